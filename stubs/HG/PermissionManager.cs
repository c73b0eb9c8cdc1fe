// Stands in for the HG Android runtime-permission plugin's PermissionManager: this device has no runtime permissions, every one is held.
using System;

namespace HG
{
	public static class PermissionManager
	{
		public static bool IsPlatformSupported() { return false; }

		public static bool IsPermissionGranted(string permission) { return true; }

		public static bool ShouldShowRequestPermissionRationale(string permission) { return false; }

		public static void RequestPermission(string permission, Action<string> onGranted, Action<string> onDenied)
		{
			if (onGranted != null) onGranted(permission);
		}
	}
}
