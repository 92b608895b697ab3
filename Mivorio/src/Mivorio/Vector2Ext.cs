/*
 * Rotates a 2D vector by degrees, counterclockwise when y points up; e.g. (1,0) rotated by 90
 * gives about (0,1).
 */
using UnityEngine;

namespace Mivorio
{
    public static class Vector2Ext
    {
        public static Vector2 Rotate(this Vector2 v, float degrees)
        {
			var sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
			var cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
			
			var tx = v.x;
			var ty = v.y;
			v.x = (cos * tx) - (sin * ty);
			v.y = (sin * tx) + (cos * ty);
			return v;
        }
    }
}
