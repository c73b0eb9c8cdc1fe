// Stands in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): no Java here; calls do nothing and answer defaults, a device-locale query answers "en_US".
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		static T Answer<T>(string method) => typeof(T) == typeof(string) && method.IndexOf("locale", StringComparison.OrdinalIgnoreCase) >= 0 ? (T)(object)"en_US" : default(T);
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) => Answer<T>(methodName);
		public void CallStatic(string methodName, params object[] args) { }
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
