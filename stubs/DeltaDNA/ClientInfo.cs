// Stand-in for the deltaDNA SDK's DeltaDNA.ClientInfo: the facts about this machine, read from .NET.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace DeltaDNA
{
    public static class ClientInfo
    {
        public static string Platform { get { return "PC_CLIENT"; } }
        public static string DeviceName { get { return Environment.MachineName; } }
        public static string DeviceModel { get { return RuntimeInformation.OSArchitecture.ToString(); } }
        public static string DeviceType { get { return "PC"; } }
        public static string OperatingSystem { get { return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows" : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "Mac OS X" : "Linux"; } }
        public static string OperatingSystemVersion { get { return Environment.OSVersion.VersionString; } }
        public static string Manufacturer { get { return string.Empty; } }
        public static string TimezoneOffset { get { var o = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now); return (o < TimeSpan.Zero ? "-" : "+") + o.ToString(@"hh\:mm"); } }
        public static string CountryCode { get { try { return RegionInfo.CurrentRegion.TwoLetterISORegionName; } catch (ArgumentException) { return null; } } }
        public static string LanguageCode { get { return CultureInfo.CurrentCulture.TwoLetterISOLanguageName; } }
        public static string Locale { get { return CultureInfo.CurrentCulture.Name.Replace('-', '_'); } }
    }
}
