/*
 * Build targets by platform and debug or release, where each Local value equals its non-local
 * counterpart plus ten.
 */
namespace Mivorio
{
	public enum BuildPlatform
	{
		AndroidDebug = 1,
		iOSDebug = 2,
		AndroidRelease = 3,
		iOSRelease = 4,
		WindowsDebug = 5,
		WindowsRelease = 6,
		LocalAndroidDebug = 11,
		LocaliOSDebug = 12,
		LocalAndroidRelease = 13,
		LocaliOSRelease = 14,
		LocalWindowsDebug = 15,
		LocalWindowsRelease = 16,
	}
}
