/*
 * Fixed build flags marking this build as an Android release build; IsDebug is derived as the
 * negation of IsRelease, so the two never disagree.
 */
using UnityEngine;

namespace Mivorio
{
    public static class BuildConfig
    {
        public static bool IsAndroid => true;
        public static bool IsIOS => false;
        public static bool IsWindows => false;
        public static bool IsEditor => false;
        public static bool IsLocal => false;
        public static bool IsRelease => true;
        public static bool IsDebug => !IsRelease;
        public static bool IsXignCode => false;
    }
}
