/*
 * Extension predicates that classify a BuildPlatform value by whether it is one of a fixed list of
 * enum members: local builds, debug builds, release builds and iOS builds. Each check is a plain
 * chain of equality tests, so any value not named in a list returns false. PackageVersion.IsLocal
 * casts its short Platform field to BuildPlatform and calls IsLocal here.
 */
namespace Mivorio
{
	public static class BuildPlatformEx
	{
		public static bool IsLocal(this BuildPlatform platform)
		{
			return platform == BuildPlatform.LocalAndroidDebug
				|| platform == BuildPlatform.LocaliOSDebug
				|| platform == BuildPlatform.LocalAndroidRelease
				|| platform == BuildPlatform.LocaliOSRelease
				|| platform == BuildPlatform.LocalWindowsDebug
				|| platform == BuildPlatform.LocalWindowsRelease;
		}

		/// <summary>
		/// IsDebug and IsRelease are separate lists rather than negations of each other, so a value
		/// in neither list returns false from both.
		/// </summary>
		public static bool IsDebug(this BuildPlatform platform)
		{
			return platform == BuildPlatform.AndroidDebug
				|| platform == BuildPlatform.LocalAndroidDebug
				|| platform == BuildPlatform.iOSDebug
				|| platform == BuildPlatform.LocaliOSDebug
				|| platform == BuildPlatform.WindowsDebug
				|| platform == BuildPlatform.LocalWindowsDebug;
		}

		public static bool IsRelease(this BuildPlatform platform)
		{
			return platform == BuildPlatform.AndroidRelease
				|| platform == BuildPlatform.LocalAndroidRelease
				|| platform == BuildPlatform.iOSRelease
				|| platform == BuildPlatform.LocaliOSRelease
				|| platform == BuildPlatform.WindowsRelease
				|| platform == BuildPlatform.LocalWindowsRelease;
		}

		public static bool IsIOS(this BuildPlatform platform)
		{
			return platform == BuildPlatform.iOSDebug
				|| platform == BuildPlatform.iOSRelease
				|| platform == BuildPlatform.LocaliOSDebug
				|| platform == BuildPlatform.LocaliOSRelease;
		}
	}
}
