// Stands in for Unity's UnityEngine.Assertions.Assert: a failed assertion is logged as Unity does.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static bool raiseExceptions { get; set; }
		static void Fail(string message, string user)
		{
			string text = "Assertion failure. " + message + (string.IsNullOrEmpty(user) ? "" : "\n" + user);
			if (raiseExceptions) throw new AssertionException(text, user);
			Debug.LogAssertion(text);
		}
		public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
		public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
		public static void IsNull<T>(T value, string message = null) where T : class { if (value is Object o ? o : value != null) Fail("Value was not Null", message); }
		public static void IsNotNull<T>(T value, string message = null) where T : class { if (value is Object o ? !o : value == null) Fail("Value was Null", message); }
		public static void AreEqual<T>(T expected, T actual, string message = null) { if (!Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message); }
		public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (Equals(expected, actual)) Fail("Values are equal. Expected: " + expected + " != " + actual, message); }
	}
	public class AssertionException : UnityException
	{
		public AssertionException(string message, string userMessage) : base(message) { }
	}
}
