// Stand-in for the AppsFlyer SDK (global AppsFlyer): tracking goes nowhere, every call does nothing.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static void init(string devKey)
    {
    }

    public static void setIsDebug(bool shouldEnable)
    {
    }

    public static void setCustomerUserID(string id)
    {
    }

    public static void updateServerUninstallToken(string token)
    {
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
    }
}
