/*
 * Holds layer names and resolves their indices once, at static initialization, through
 * LayerMask.NameToLayer, which returns -1 for an undefined layer.
 */
using UnityEngine;

namespace Mivorio
{
    public static class Layer
    {
        public static class Name
        {
            public static readonly string Fx = "TransparentFX";
            public static readonly string UiBillboard = "UiBillboard";
        }

        public static class Index
        {
            public static readonly int Fx = LayerMask.NameToLayer(Name.Fx);
            public static readonly int UiBillboard = LayerMask.NameToLayer(Name.UiBillboard);
        }
    }
}
