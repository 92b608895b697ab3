using System.Globalization;

namespace Mivorio
{
    /// <summary>
    /// Device information that the native plugin gives on a phone; here it is read from the
    /// system's region settings.
    /// </summary>
    public static class UnityMobileNetworkInfo
    {
        /// <summary>
        /// The two-letter ISO country code of the device, e.g. "KR".
        /// </summary>
        public static string GetLocaleCountryCode()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }
    }
}
