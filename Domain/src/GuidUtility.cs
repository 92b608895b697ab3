/*
 * Returns a new random GUID as 32 hex digits without hyphens.
 */
using System;

namespace Domain
{
    public static class GuidUtility
    {
        public static string GenerateGuidString()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
