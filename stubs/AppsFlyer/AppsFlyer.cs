// Stand-in for the AppsFlyer Unity plugin's static AppsFlyer class: keeps the events tracked in a list and sends nothing.
using System;
using System.Collections.Generic;

public static class AppsFlyer
{
    static readonly string appsFlyerId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "-" + new Random().Next(1000000, 9999999);

    public static string DevKey { get; private set; }
    public static string AppId { get; private set; }
    public static string CustomerUserId { get; private set; }

    // Every rich event tracked, in order, for a test to read.
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> TrackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static string getAppsFlyerId() { return appsFlyerId; }
    public static void init(string devKey) { DevKey = devKey; }
    public static void setAppID(string appleAppId) { AppId = appleAppId; }
    public static void setIsDebug(bool shouldEnable) { }
    public static void setCustomerUserID(string id) { CustomerUserId = id; }
    // No conversion data comes here, so the named object is never called back.
    public static void loadConversionData(string callbackObject) { }
    public static void trackAppLaunch() { }
    public static void updateServerUninstallToken(string token) { }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        lock (TrackedEvents) TrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, eventValues));
    }
}
