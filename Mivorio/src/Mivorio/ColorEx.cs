using UnityEngine;

namespace Mivorio
{
    public static class ColorEx
    {
        /// <summary>
        /// White with alpha 0, the start colour of a fade-in to white.
        /// </summary>
        public static readonly Color ClearWhite = new Color(1f, 1f, 1f, 0f);

        public static Color SetAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }
    }
}
