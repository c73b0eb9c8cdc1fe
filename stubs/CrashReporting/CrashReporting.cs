// Stand-in for Unity Performance Reporting's UnityEngine.CrashLog.CrashReporting: no crash service here, so nothing is reported.
namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        public static void Init(string cloudProjectId, string appVersion = "", string userIdentifier = "") { }
    }
}
