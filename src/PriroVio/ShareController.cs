namespace PriroVio
{
	using UnityEngine;

	/// <summary>
	/// The device's share sheet, through the native plugin.
	/// </summary>
	public class ShareController : MonoBehaviour
	{
		private const string CLASS_NAME = "unity.talsavik.com.psplugin.unity.PSUnityWrapper";

		public void Share(string message, string subject, string url, string imagePath, string title)
		{
			CallNative("Share", message, subject, url, imagePath, title);
		}

		/// <summary>
		/// Shares the link to this game (the native side knows the store page).
		/// </summary>
		public void ShareGameLink()
		{
			CallNative("ShareGameLink");
		}

		public void ShareUrl(string url, string title)
		{
			CallNative("ShareUrl", url, title);
		}

		public void ShareScreenShot(string imagePath, string title, string message)
		{
			CallNative("ShareScreenShot", imagePath, title, message);
		}

		private static void CallNative(string method, params object[] args)
		{
			using (AndroidJavaClass unityWrapperClass = new AndroidJavaClass(CLASS_NAME))
			{
				unityWrapperClass.CallStatic(method, args);
			}
		}
	}
}
