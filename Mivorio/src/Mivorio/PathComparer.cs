/*
 * Treats two paths as equal when they differ only in backslash versus forward slash, for use as a
 * set or dictionary comparer.
 */
using System;
using System.Collections.Generic;

namespace Mivorio
{
    public class PathComparer : IEqualityComparer<string>
    {
        public bool Equals(string path0, string path1)
        {
            return path0.Replace('\\', '/') == path1.Replace('\\', '/');
        }

        public static bool StaticEquals(string path0, string path1)
        {
            return path0.Replace('\\', '/') == path1.Replace('\\', '/');
        }

        public int GetHashCode(string path)
        {
            // Hashing normalizes separators the same way as Equals, so paths that compare equal
            // also hash alike.
            return path.Replace('\\', '/').GetHashCode();
        }
    }
}
