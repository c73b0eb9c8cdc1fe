// Stands in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass) and, behind it, the game's own Android plugin (psplugin): no Java
// here; calls do nothing and answer defaults, a device-locale query answers "en_US". The plugin's country-code query (the device's calling
// code, 34) and Google+ sign-in answer as the plugin does: a JSON message with the call's callback_id, sent on the next frame to
// PSPluginController's InvokeCallback. A sign-in answers the account in the JSON file named by GPLUS_STANDIN_DATA
// ({"scope","accountId","accountName","idToken","token"}), cancelled where there is none.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public const string GooglePlusDataVariable = "GPLUS_STANDIN_DATA";
		static bool s_GooglePlusConnected;
		readonly string m_Class;

		public AndroidJavaObject(string className, params object[] args) { m_Class = className; }
		T Answer<T>(string method)
		{
			if (typeof(T) == typeof(AndroidJavaObject) && method == "GetInstance") return (T)(object)new AndroidJavaObject(m_Class);
			if (typeof(T) == typeof(bool) && method == "IsConnected" && m_Class.EndsWith(".GooglePlusLogin")) return (T)(object)s_GooglePlusConnected;
			return typeof(T) == typeof(string) && method.IndexOf("locale", StringComparison.OrdinalIgnoreCase) >= 0 ? (T)(object)"en_US" : default(T);
		}
		void Plugin(string method, object[] args)
		{
			JObject answer;
			if (m_Class.EndsWith(".PSUnityWrapper") && method == "GetUsersCountryCode") answer = new JObject { ["countryCode"] = "34" };
			else if (m_Class.EndsWith(".GooglePlusLogin") && method == "Connect")
			{
				string path = Environment.GetEnvironmentVariable(GooglePlusDataVariable);
				answer = !string.IsNullOrEmpty(path) && File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
				s_GooglePlusConnected = answer.HasValues;
				answer["success"] = s_GooglePlusConnected;
			}
			else
			{
				if (m_Class.EndsWith(".GooglePlusLogin") && method == "Disconnect") s_GooglePlusConnected = false;
				return;
			}
			answer["callback_id"] = Convert.ToInt32(args.Last());
			string message = answer.ToString(Newtonsoft.Json.Formatting.None);
			Engine.Post(() =>
			{
				GameObject target = GameObject.Find("PriroVio.PSPluginController");
				if (target) foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>()) Engine.Invoke(b, "InvokeCallback", message);
			});
		}
		public void Call(string methodName, params object[] args) => Plugin(methodName, args);
		public T Call<T>(string methodName, params object[] args) => Answer<T>(methodName);
		public void CallStatic(string methodName, params object[] args) => Plugin(methodName, args);
		public T CallStatic<T>(string methodName, params object[] args) => Answer<T>(methodName);
		public T GetStatic<T>(string fieldName) => default(T);
		public void SetStatic<T>(string fieldName, T val) { }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
