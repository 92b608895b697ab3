// Stand-in for the TypeAlias library: marks a type for a channel's message alias table.
using System;

namespace TypeAlias
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum)]
    public sealed class TypeAliasAttribute : Attribute
    {
        public TypeAliasAttribute()
        {
        }
    }
}
