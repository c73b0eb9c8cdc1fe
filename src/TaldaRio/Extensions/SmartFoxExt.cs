/*
 * Gives SmartFox data a fluent read style. Each method here is an extension that passes its
 * arguments unchanged to the SmartFoxUtils method of the same name and returns that result; the
 * class holds no state of its own. There are three groups of receivers: Variables read as a whole,
 * ISFSObject fields read by string key, and ISFSArray slots read by int index. Every read takes a
 * caller default, and SmartFoxUtils receives it and decides when to use it. IsNullOrEmpty is the
 * one method that computes its answer here.
 */
namespace TaldaRio.Extensions {

	public static class SmartFoxExt{

		/// <summary>
		/// Variable reads come in value and nullable pairs. C# picks the plain overload when the
		/// default is a value such as false. It picks the nullable one when the default is null or
		/// a bool?, so v.GetBool(null) returns a bool? that the caller must check.
		/// </summary>
		public static bool GetBool(this Sfs2X.Entities.Variables.Variable obj, bool defaultValue) {
			return SmartFoxUtils.GetBool(obj, defaultValue);
		}

		public static bool? GetBool(this Sfs2X.Entities.Variables.Variable obj, bool? defaultValue) {
			return SmartFoxUtils.GetBool(obj, defaultValue);
		}

		/// <summary>
		/// An int default such as 0 still binds to this double overload, because C# ranks int to
		/// double as a better conversion than int to double?.
		/// </summary>
		public static double GetDouble(this Sfs2X.Entities.Variables.Variable obj, double defaultValue) {
			return SmartFoxUtils.GetDouble(obj, defaultValue);
		}

		public static double? GetDouble(this Sfs2X.Entities.Variables.Variable obj, double? defaultValue) {
			return SmartFoxUtils.GetDouble(obj, defaultValue);
		}

		public static int GetInt(this Sfs2X.Entities.Variables.Variable obj, int defaultValue) {
			return SmartFoxUtils.GetInt(obj, defaultValue);
		}

		public static int? GetInt(this Sfs2X.Entities.Variables.Variable obj, int? defaultValue) {
			return SmartFoxUtils.GetInt(obj, defaultValue);
		}

		/// <summary>
		/// Unlike the ISFSObject and ISFSArray string reads, this parameter has no default value,
		/// so a default must always be passed.
		/// </summary>
		public static string GetString(this Sfs2X.Entities.Variables.Variable obj, string defaultValue) {
			return SmartFoxUtils.GetString(obj, defaultValue);
		}

		/// <summary>
		/// Variable reads cover only bool, double, int, string, array and object. Byte, short, long
		/// and float values have overloads only for ISFSObject and ISFSArray receivers.
		/// </summary>
		public static Sfs2X.Entities.Data.ISFSArray GetArray(this Sfs2X.Entities.Variables.Variable obj, Sfs2X.Entities.Data.ISFSArray defaultValue) {
			return SmartFoxUtils.GetArray(obj, defaultValue);
		}

		public static Sfs2X.Entities.Data.ISFSObject GetObject(this Sfs2X.Entities.Variables.Variable obj, Sfs2X.Entities.Data.ISFSObject defaultValue) {
			return SmartFoxUtils.GetObject(obj, defaultValue);
		}

		// SFS Object
		public static bool GetBool(this Sfs2X.Entities.Data.ISFSObject obj, string key, bool defaultValue) {
			// The key and the default go to SmartFoxUtils exactly as given; there is no null or
			// empty check on the key here.
			return SmartFoxUtils.GetBool(obj, key, defaultValue);
		}

		public static bool? GetBool(this Sfs2X.Entities.Data.ISFSObject obj, string key, bool? defaultValue) {
			return SmartFoxUtils.GetBool(obj, key, defaultValue);
		}

		/// <summary>
		/// A constant default like 0 fits both byte and byte?. C# prefers the plain byte overload,
		/// so only an explicit null or a byte? value reaches the nullable one.
		/// </summary>
		public static byte GetByte(this Sfs2X.Entities.Data.ISFSObject obj, string key, byte defaultValue) {
			return SmartFoxUtils.GetByte(obj, key, defaultValue);
		}

		public static byte? GetByte(this Sfs2X.Entities.Data.ISFSObject obj, string key, byte? defaultValue) {
			return SmartFoxUtils.GetByte(obj, key, defaultValue);
		}

		public static int GetInt(this Sfs2X.Entities.Data.ISFSObject obj, string key, int defaultValue) {
			return SmartFoxUtils.GetInt(obj, key, defaultValue);
		}

		public static int? GetInt(this Sfs2X.Entities.Data.ISFSObject obj, string key, int? defaultValue) {
			return SmartFoxUtils.GetInt(obj, key, defaultValue);
		}

		public static short GetShort(this Sfs2X.Entities.Data.ISFSObject obj, string key, short defaultValue) {
			return SmartFoxUtils.GetShort(obj, key, defaultValue);
		}

		public static short? GetShort(this Sfs2X.Entities.Data.ISFSObject obj, string key, short? defaultValue) {
			return SmartFoxUtils.GetShort(obj, key, defaultValue);
		}

		public static long GetLong(this Sfs2X.Entities.Data.ISFSObject obj, string key, long defaultValue) {
			return SmartFoxUtils.GetLong(obj, key, defaultValue);
		}

		public static long? GetLong(this Sfs2X.Entities.Data.ISFSObject obj, string key, long? defaultValue) {
			return SmartFoxUtils.GetLong(obj, key, defaultValue);
		}

		public static float GetFloat(this Sfs2X.Entities.Data.ISFSObject obj, string key, float defaultValue) {
			return SmartFoxUtils.GetFloat(obj, key, defaultValue);
		}

		public static float? GetFloat(this Sfs2X.Entities.Data.ISFSObject obj, string key, float? defaultValue) {
			return SmartFoxUtils.GetFloat(obj, key, defaultValue);
		}

		public static double GetDouble(this Sfs2X.Entities.Data.ISFSObject obj, string key, double defaultValue) {
			return SmartFoxUtils.GetDouble(obj, key, defaultValue);
		}

		public static double? GetDouble(this Sfs2X.Entities.Data.ISFSObject obj, string key, double? defaultValue) {
			return SmartFoxUtils.GetDouble(obj, key, defaultValue);
		}

		/// <summary>
		/// The default is optional and null here, so obj.GetString(key) is a valid short form. The
		/// same holds for GetStringArray, GetObject and GetArray on ISFSObject.
		/// </summary>
		public static string GetString(this Sfs2X.Entities.Data.ISFSObject obj, string key, string defaultValue = null) {
			return SmartFoxUtils.GetString(obj, key, defaultValue);
		}

		// SFS Array
		public static bool IsNullOrEmpty(this Sfs2X.Entities.Data.ISFSArray array) {
			// Extension methods can be invoked on a null reference, so arr.IsNullOrEmpty() needs
			// no guard at the call site. The || stops before Count is read when array is null. For
			// example, null gives true, 0 items gives true and 3 items gives false.
			return array == null || array.Count == 0;
		}

		/// <summary>
		/// From here on, the keyed reads return array or container types. ByteArray is the
		/// Sfs2X.Util buffer class, not a byte[].
		/// </summary>
		public static Sfs2X.Util.ByteArray GetByteArray(this Sfs2X.Entities.Data.ISFSObject obj, string key, Sfs2X.Util.ByteArray defaultValue) {
			return SmartFoxUtils.GetByteArray(obj, key, defaultValue);
		}

		public static int[] GetIntArray(this Sfs2X.Entities.Data.ISFSObject obj, string key, int[] defaultValue) {
			return SmartFoxUtils.GetIntArray(obj, key, defaultValue);
		}

		/// <summary>
		/// GetShortArray, GetBoolArray and GetSfsArray exist only for ISFSObject receivers; the
		/// ISFSArray group below has no counterpart for them.
		/// </summary>
		public static short[] GetShortArray(this Sfs2X.Entities.Data.ISFSObject obj, string key, short[] defaultValue) {
			return SmartFoxUtils.GetShortArray(obj, key, defaultValue);
		}

		public static long[] GetLongArray(this Sfs2X.Entities.Data.ISFSObject obj, string key, long[] defaultValue) {
			return SmartFoxUtils.GetLongArray(obj, key, defaultValue);
		}

		public static float[] GetFloatArray(this Sfs2X.Entities.Data.ISFSObject obj, string key, float[] defaultValue) {
			return SmartFoxUtils.GetFloatArray(obj, key, defaultValue);
		}

		public static double[] GetDoubleArray(this Sfs2X.Entities.Data.ISFSObject obj, string key, double[] defaultValue) {
			return SmartFoxUtils.GetDoubleArray(obj, key, defaultValue);
		}

		public static string[] GetStringArray(this Sfs2X.Entities.Data.ISFSObject obj, string key, string[] defaultValue = null) {
			return SmartFoxUtils.GetStringArray(obj, key, defaultValue);
		}

		/// <summary>
		/// GetSfsArray and GetArray both return an ISFSArray from a key but forward to two
		/// different SmartFoxUtils methods. Their results on the same input depend on those helpers
		/// and are not assumed equal here.
		/// </summary>
		public static Sfs2X.Entities.Data.ISFSArray GetSfsArray(this Sfs2X.Entities.Data.ISFSObject obj, string key, Sfs2X.Entities.Data.ISFSArray defaultValue) {
			return SmartFoxUtils.GetSfsArray(obj, key, defaultValue);
		}

		public static bool[] GetBoolArray(this Sfs2X.Entities.Data.ISFSObject obj, string key, bool[] defaultValue) {
			return SmartFoxUtils.GetBoolArray(obj, key, defaultValue);
		}

		public static Sfs2X.Entities.Data.ISFSObject GetObject(this Sfs2X.Entities.Data.ISFSObject obj, string key, Sfs2X.Entities.Data.ISFSObject defaultValue = null) {
			return SmartFoxUtils.GetObject(obj, key, defaultValue);
		}

		public static Sfs2X.Entities.Data.ISFSArray GetArray(this Sfs2X.Entities.Data.ISFSObject obj, string key, Sfs2X.Entities.Data.ISFSArray defaultValue = null) {
			return SmartFoxUtils.GetArray(obj, key, defaultValue);
		}

		/// <summary>
		/// ISFSArray reads address a slot by zero-based index. The index goes to SmartFoxUtils
		/// unchanged, with no range check in this class.
		/// </summary>
		public static bool GetBool(this Sfs2X.Entities.Data.ISFSArray arr, int index, bool defaultValue) {
			return SmartFoxUtils.GetBool(arr, index, defaultValue);
		}

		public static bool? GetBool(this Sfs2X.Entities.Data.ISFSArray arr, int index, bool? defaultValue) {
			return SmartFoxUtils.GetBool(arr, index, defaultValue);
		}

		public static byte GetByte(this Sfs2X.Entities.Data.ISFSArray arr, int index, byte defaultValue) {
			return SmartFoxUtils.GetByte(arr, index, defaultValue);
		}

		public static byte? GetByte(this Sfs2X.Entities.Data.ISFSArray arr, int index, byte? defaultValue) {
			return SmartFoxUtils.GetByte(arr, index, defaultValue);
		}

		public static int GetInt(this Sfs2X.Entities.Data.ISFSArray arr, int index, int defaultValue) {
			return SmartFoxUtils.GetInt(arr, index, defaultValue);
		}

		public static int? GetInt(this Sfs2X.Entities.Data.ISFSArray arr, int index, int? defaultValue) {
			return SmartFoxUtils.GetInt(arr, index, defaultValue);
		}

		public static short GetShort(this Sfs2X.Entities.Data.ISFSArray arr, int index, short defaultValue) {
			return SmartFoxUtils.GetShort(arr, index, defaultValue);
		}

		public static short? GetShort(this Sfs2X.Entities.Data.ISFSArray arr, int index, short? defaultValue) {
			return SmartFoxUtils.GetShort(arr, index, defaultValue);
		}

		public static long GetLong(this Sfs2X.Entities.Data.ISFSArray arr, int index, long defaultValue) {
			return SmartFoxUtils.GetLong(arr, index, defaultValue);
		}

		public static long? GetLong(this Sfs2X.Entities.Data.ISFSArray arr, int index, long? defaultValue) {
			return SmartFoxUtils.GetLong(arr, index, defaultValue);
		}

		public static float GetFloat(this Sfs2X.Entities.Data.ISFSArray arr, int index, float defaultValue) {
			return SmartFoxUtils.GetFloat(arr, index, defaultValue);
		}

		public static float? GetFloat(this Sfs2X.Entities.Data.ISFSArray arr, int index, float? defaultValue) {
			return SmartFoxUtils.GetFloat(arr, index, defaultValue);
		}

		public static double GetDouble(this Sfs2X.Entities.Data.ISFSArray arr, int index, double defaultValue) {
			return SmartFoxUtils.GetDouble(arr, index, defaultValue);
		}

		public static double? GetDouble(this Sfs2X.Entities.Data.ISFSArray arr, int index, double? defaultValue) {
			return SmartFoxUtils.GetDouble(arr, index, defaultValue);
		}

		public static string GetString(this Sfs2X.Entities.Data.ISFSArray arr, int index, string defaultValue = null) {
			return SmartFoxUtils.GetString(arr, index, defaultValue);
		}

		/// <summary>
		/// The index-based array reads mirror the keyed ones, except that GetStringArray below has
		/// no default value for its parameter.
		/// </summary>
		public static Sfs2X.Util.ByteArray GetByteArray(this Sfs2X.Entities.Data.ISFSArray arr, int index, Sfs2X.Util.ByteArray defaultValue) {
			return SmartFoxUtils.GetByteArray(arr, index, defaultValue);
		}

		public static int[] GetIntArray(this Sfs2X.Entities.Data.ISFSArray arr, int index, int[] defaultValue) {
			return SmartFoxUtils.GetIntArray(arr, index, defaultValue);
		}

		public static long[] GetLongArray(this Sfs2X.Entities.Data.ISFSArray arr, int index, long[] defaultValue) {
			return SmartFoxUtils.GetLongArray(arr, index, defaultValue);
		}

		public static float[] GetFloatArray(this Sfs2X.Entities.Data.ISFSArray arr, int index, float[] defaultValue) {
			return SmartFoxUtils.GetFloatArray(arr, index, defaultValue);
		}

		public static double[] GetDoubleArray(this Sfs2X.Entities.Data.ISFSArray arr, int index, double[] defaultValue) {
			return SmartFoxUtils.GetDoubleArray(arr, index, defaultValue);
		}

		public static string[] GetStringArray(this Sfs2X.Entities.Data.ISFSArray arr, int index, string[] defaultValue) {
			return SmartFoxUtils.GetStringArray(arr, index, defaultValue);
		}

		/// <summary>
		/// Defaulting to null lets nested structures be walked as chains like
		/// arr.GetObject(i).GetArray("k"). When the first call returns null, the second passes that
		/// null receiver on to SmartFoxUtils.
		/// </summary>
		public static Sfs2X.Entities.Data.ISFSObject GetObject(this Sfs2X.Entities.Data.ISFSArray arr, int index, Sfs2X.Entities.Data.ISFSObject defaultValue = null) {
			return SmartFoxUtils.GetObject(arr, index, defaultValue);
		}

		public static Sfs2X.Entities.Data.ISFSArray GetArray(this Sfs2X.Entities.Data.ISFSArray arr, int index, Sfs2X.Entities.Data.ISFSArray defaultValue = null) {
			return SmartFoxUtils.GetArray(arr, index, defaultValue);
		}
	}
}
