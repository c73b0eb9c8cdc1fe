namespace PriroVio
{
	using UnityEngine;

	/// <summary>
	/// Device vibration through the native plugin.
	/// </summary>
	public class VibrationController : MonoBehaviour
	{
		private const string CLASS_NAME = "unity.talsavik.com.psplugin.unity.PSUnityWrapper";

		public void Vibrate(long milliseconds)
		{
			using (AndroidJavaClass unityWrapperClass = new AndroidJavaClass(CLASS_NAME))
			{
				unityWrapperClass.CallStatic("Vibrate", milliseconds);
			}
		}
	}
}
