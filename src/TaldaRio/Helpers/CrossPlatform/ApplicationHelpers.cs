/*
 * Checks for free disk space and for Android external storage write permission, and shows
 * localized native dialogs when either is missing. The space check probes by creating a temporary
 * file, extending it to the requested size and deleting it again. The permission check counts
 * attempts in a static field shared by all calls. It asks the system directly at first, then asks
 * again only while the system advises explaining the request. Past that, it shows a dialog leading
 * to the app's settings page, where declining quits the application. Both error variants return
 * false at once and leave any retry to the callback that runs when the user answers.
 */
using System;
using System.IO;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace TaldaRio.Helpers.CrossPlatform
{
    public static class ApplicationHelpers
    {
        /// <summary>
        /// Counts calls that reached a request or dialog. It is never reset, so the three-try limit
        /// lasts for the whole process.
        /// </summary>
        private static int countTriesPermission = 0;

        public static string GetAppLanguage()
        {
            return PriroVio.PSPluginController.GetDeviceLocale();
        }

        public static bool CheckAvailableDiskSpace(long RequiredMB = 50)
        {
            // A required size of zero or less skips the probe and reports false.
            if (RequiredMB > 0)
            {
                try
                {
                    string FileName = Utils.CombinePaths(Application.persistentDataPath, "space_checker.dat");
                    Utils.DeleteFile(FileName);

                    using (var fs = new FileStream(FileName, FileMode.CreateNew))
                    {
                        try
                        {
                            // Seeking past the end and writing one byte forces the file to
                            // RequiredMB MiB plus one byte. For 50 that is 52,428,800 + 1 bytes.
                            // If it cannot be written, the inner catch reports too little space.
                            fs.Seek(RequiredMB * 1024L * 1024L, SeekOrigin.Begin);
                            fs.WriteByte(0);
                            fs.Flush();
                            return true;
                        }
                        catch (Exception ex)
                        {
                            PSLog.F(CommonLogCategories.Connection, e: ex)($"Not enough required space to allocate {RequiredMB} MB");
                            return false;
                        }
                        finally
                        {
                            // Runs on success too, so the probe file is closed and deleted before
                            // true reaches the caller.
                            fs.Close();
                            Utils.DeleteFile(FileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Covers failures outside the write itself, such as creating or deleting the
                    // probe file. These also end in false.
                    PSLog.F(CommonLogCategories.Connection, e: ex)($"Failed to check for required disk space, might need some permissions?");
                }
            }

            return false;
        }

        public static bool CheckAvailableDiskSpaceWithError(long RequiredMB = 50, Action callback = null)
        {
            if (CheckAvailableDiskSpace(RequiredMB))
            {
                return true;
            }
            else
            {
                // The callback runs whichever way the dialog is answered, since the bool it
                // receives is ignored. This method has already returned false by then.
                NativeDialogHelper.ShowDialog(
                    LocalizationHelper.GetLocale(LocalizationHelper.ERROR_NOT_ENOUGH_DISK_SPACE, RequiredMB),
                    LocalizationHelper.GetLocale(LocalizationHelper.ERROR_GENERIC_TITLE),
                    accept => { callback.SafeInvoke(); },
                    LocalizationHelper.GetLocale(LocalizationHelper.BUTTON_TRY_AGAIN)
                );
            }

            return false;
        }

        public static bool CheckAcceptedDiskPermissionWithError(Action callback, Action waitSomeCallback = null)
        {
            var isAndroidPermissionSupported = HG.PermissionManager.IsPlatformSupported();
            var isAcceptedExternalStoragePermission =
                HG.PermissionManager.IsPermissionGranted("android.permission.WRITE_EXTERNAL_STORAGE");

            // Platforms without the permission API, or with the permission already granted, pass
            // straight away.
            if (!isAndroidPermissionSupported || isAcceptedExternalStoragePermission)
                return true;


            var isShouldShowRequestPermissionRationale =
                HG.PermissionManager.ShouldShowRequestPermissionRationale(
                    "android.permission.WRITE_EXTERNAL_STORAGE");

            // Trace: the first call always requests. The second and third calls request again only
            // if the rationale flag is set. Any call after three, or any with the flag unset,
            // shows the settings dialog instead.
            if (countTriesPermission == 0 ||
                (isShouldShowRequestPermissionRationale && countTriesPermission > 0 && countTriesPermission < 3))
            {
                // A refusal leads to a dialog whose button runs the same callback, letting the
                // caller start the check again.
                HG.PermissionManager.RequestPermission("android.permission.WRITE_EXTERNAL_STORAGE",
                    accepted => { callback.SafeInvoke(); }, canceled => { ShowCanceledPermissionDialog(callback); });
            }
            else
            {
                ShowRememberedCanceledPermissionDialog(waitSomeCallback);
            }

            // The counter rises after either branch, including when only the settings dialog was
            // shown.
            countTriesPermission++;
            return false;
        }

        private static void ShowCanceledPermissionDialog(Action callback)
        {
            NativeDialogHelper.ShowDialog(
                LocalizationHelper.GetLocale(LocalizationHelper.ERROR_EXTERNAL_STORAGE_UNAUTHORIZED),
                LocalizationHelper.GetLocale(LocalizationHelper.ERROR_EXTERNAL_STORAGE_UNAUTHORIZED_DENYED_TITLE),
                accept => { callback.SafeInvoke(); },
                LocalizationHelper.GetLocale(LocalizationHelper.BUTTON_ACCEPT_EXTERNAL_STORAGE_UNAUTHORIZED)
            );
        }

        private static void ShowRememberedCanceledPermissionDialog(Action callback)
        {
            NativeDialogHelper.ShowDialog(
                LocalizationHelper.GetLocale(LocalizationHelper
                    .ERROR_EXTERNAL_STORAGE_UNAUTHORIZED_REMEMBERED),
                LocalizationHelper.GetLocale(LocalizationHelper
                    .ERROR_EXTERNAL_STORAGE_UNAUTHORIZED_REMEMBERED_DENYED_TITLE),
                accept =>
                {
                    // Accepting runs the callback before opening the settings screen; any other
                    // answer quits the application.
                    if (accept)
                    {
                        callback.SafeInvoke();
                        SendToAndroidAppSettings();
                    }
                    else
                    {
                        Application.Quit();
                    }
                },
                LocalizationHelper.GetLocale(LocalizationHelper
                    .BUTTON_ACCEPT_EXTERNAL_STORAGE_UNAUTHORIZED_REMEMBERED)
            );
        }

        /// <summary>
        /// Opens the system app-details screen for this package through JNI. Every Java object is
        /// disposed at the end of the try block.
        /// </summary>
        private static void SendToAndroidAppSettings()
        {
            try
            {
                using var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                using var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

                string packageName = currentActivity.Call<string>("getPackageName");

                using var uriClass = new AndroidJavaClass("android.net.Uri");
                // The URI is built from the scheme "package" and this app's package name.
                using var uri = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null);

                using var intent = new AndroidJavaObject("android.content.Intent",
                    "android.settings.APPLICATION_DETAILS_SETTINGS", uri);
                intent.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                intent.Call<AndroidJavaObject>("setFlags", 268435456); // FLAG_ACTIVITY_NEW_TASK
                currentActivity.Call("startActivity", intent);
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so the dialog's accept handler always
                // completes.
                Debug.LogException(e);
            }
        }
    }
}
