using System.Collections;
using System.IO;
using UnityEngine;
using System;
using System.Linq;
using XUPorterJSON;
using TaldaRio.Extensions;
using PriroVio;

namespace TaldaRio
{
	/// <summary>
	/// Support for pre-install method that allows orders to be able to arrive at app 'already preinstalled'.
	/// </summary>
	/// <remarks>
	/// Product manager must put a text file within the /etc/ folder that matches the mask; ps_preinstall_{app_bundle_identifier}.
	/// Contents of the text file must contain a valid JSON object <br/>{ &quot;psAffiliate&quot; : &quot;Value&quot; }</br>
	/// Product manager may also try .ps_preinstall_{app_bundle_identifier} in /etc folder.
	/// App will check for this file and if it exists, app will load the file the first time Affiliate is read. If data was discovered
	/// the property Affiliate will be available on PreinstallTracking now containing the discovered data.
	/// Unfortunately the /etc/ folder is not readable on latest kindle devices, while psAffiliate is a very important value we 
	/// need to use a different method. Setup the same thing as described above for the Kindle partners but get a SD card sticker
	/// and insert it and put the ps_preinstall folder contents on the /sdcard/ directory (root of the sdcard).
	///
	/// In house testing done on Kindle Fire HD 10 gen 7, found paths were .psAffiliate in /, ps_preinstall_* in /etc/ and /sdcard/
	/// </remarks>
	public class PreinstallTracking
	{
		public PreinstallTracking() {}

		private static Hashtable _trackingInfo;

		/// <summary>
		/// The file lookup runs once; a null result (no file or empty file) is retried on every
		/// later read.
		/// </summary>
		private static Hashtable trackingInfo 
		{
			get
			{
				if (_trackingInfo == null)
				{
					_trackingInfo = GetTrackingInfo();
				}
				return _trackingInfo;
			}
		}
		
		/// <summary>
		/// Affiliate value from the preinstall file, or null if there is none.
		/// </summary>
		public static string Affiliate 
		{
			// Null when no file was found; the null-conditional stops a null table from throwing.
			get { return trackingInfo?.GetOrDefault<string>("psAffiliate"); }
		}
		
		private static Hashtable GetTrackingInfo() 
		{
			try
			{
				// File names carry the current platform's bundle identifier, with and without a
				// leading dot.
				var applicationBundleId = BaseSettings<ProjectSettings>.GetInstance().GetCurrentPlatformSettings().BundleIdentifier;
				var expectedFiles = new string[] {
					"ps_preinstall_" + applicationBundleId,
					".ps_preinstall_" + applicationBundleId
				};

				// Entries end in "/" because paths are built by plain concatenation; "/mnt/sdcard"
				// lacks it, so its names join without a separator.
				var possibleDirs = new string[] {
					"/system/etc/",
					PSPluginController.GetSdCardPath() + "/",
 					"/storage/sdcard0/",
 					"/sdcard/",
 					"/mnt/sdcard",
 					"/storage/emulated/0/",
 					"/storage/emulated/legacy/"
				};

				var contents = string.Empty;
				
				// Directories are scanned in list order; the break only leaves the file loop, so a
				// match in a later directory replaces an earlier one.
				for (var jj = 0; jj < possibleDirs.Length; ++jj)
				{
					for (var ii = 0; ii < expectedFiles.Length; ++ii)
					{
						if (File.Exists(possibleDirs[jj] + expectedFiles[ii]))
						{
							contents = File.ReadAllText(possibleDirs[jj] + expectedFiles[ii]);
                    		break;
						}
					}
				}

				// An empty file counts as not found.
				if (!string.IsNullOrEmpty(contents))
				{
					return XUPorterJSON.MiniJsonExtensions.hashtableFromJson(contents);
				}
				return null;
			}
			catch (Exception ex)
			{
				// On any failure an empty table is returned and cached, so Affiliate stays null
				// without retrying.
				Debug.LogWarning(ex);
			}
			return new Hashtable();
		}
	}
}
