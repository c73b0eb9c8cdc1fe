/*
 * Thin static wrappers that pass dialog, mail and store-page requests to NativeDialog and Utils.
 * Both ShowDialog overloads take content before title but hand NativeDialog the title first.
 */
using System;
using TaldaRio.UI.Native;

namespace TaldaRio.Helpers.CrossPlatform
{
    public static class NativeDialogHelper
    {
        public static void SendEmail(string to, string subject, string body)
        {
            Utils.OpenMail(to, subject, body);
        }

        public static void ShowDialog(string contentKey, string titleKey, Action callback)
        {
            // The key arguments are passed on as given; no localization lookup happens here.
            NativeDialog.ShowNativeDialog(titleKey, contentKey, callback);
        }

        public static void ShowDialog(string content, string title, Action<bool> callback, string okText = "",
            string cancelText = "", bool closeOnResult = true)
        {
            NativeDialog.ShowNativeDialog(title, content, callback, okText, cancelText, closeOnResult);
        }

        public static void ShowRateUI()
        {
            Utils.OpenAppPage();
        }

        public static void ShowShareUI()
        {
        }
    }
}
