/*
 * Provides two kinds of SmartFox client helpers: a reflection routine that drops the socket and
 * hands back a reconnect trigger, and lenient typed readers over Variable, ISFSObject and
 * ISFSArray values. The readers are layered: each public Get overload calls a TryGetX method, and
 * that method calls one of the generic TryGet wrappers once or several times. Alternative wire
 * types are tried in a fixed order until one getter returns without throwing. Exceptions from the
 * typed getters are caught and logged, and a failed read leaves the output untouched so the
 * caller's default comes back. The reflection handles are cached in static fields on first use and
 * are then shared by every SmartFox instance.
 */
using System;
using System.Reflection;
using Boo.Lang.Runtime;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Util;
using Sfs2X.Logging;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities.Data;
using TaldaRio;

namespace TaldaRio
{
    /// <summary>
    /// Stateless apart from the reflection cache below, so every reader method can be called from
    /// anywhere without setup; only the reconnect routine depends on InitSocketClientInfo having
    /// run.
    /// </summary>
    public static class SmartFoxUtils
    {
        // Binding flags for protected fields
        private const BindingFlags BF = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
        /// <summary>
        /// Handles to the socket client's non-public members, all filled together by
        /// InitSocketClientInfo and null before its first call.
        /// </summary>
        private static FieldInfo _reconnectionDelayMillisField;
        private static FieldInfo _retryTimerField;
        private static FieldInfo _reconnCounterField;
        private static MethodInfo _onRetryConnectionEventMethod;
        /// <summary>
        /// Looks the members up on the runtime type of smartfox.SocketClient. The early return
        /// tests only the delay field, so if that field is not found the whole lookup runs again on
        /// the next call. A member that is not found leaves its handle null, and the later
        /// GetValue, SetValue or Invoke on it throws.
        /// </summary>
        private static void InitSocketClientInfo(SmartFox smartfox)
        {
            if (_reconnectionDelayMillisField != null)
                return;

            var socketClientType = smartfox.SocketClient.GetType();
            _reconnectionDelayMillisField = socketClientType.GetField("reconnectionDelayMillis", BF);
            _retryTimerField = socketClientType.GetField("retryTimer", BF);
            _reconnCounterField = socketClientType.GetField("reconnCounter", BF);
            _onRetryConnectionEventMethod = socketClientType.GetMethod("OnRetryConnectionEvent", BF);
        }
        /// <summary>
        /// Compared by exact string equality, so any other library version, older or newer, makes
        /// ManagedSocketDisconnectAndReconnect throw before any reflection runs.
        /// </summary>
        private readonly static string LAST_SUPPORTED_VERSION = "1.7.6";
        
        /// <summary>
        /// Synchronously disconnect and prepare for manual reconnection
        /// this code is meant to duplicate partially SocketClient.Disconnect() inside the sockedClient.OnReconnectionLost but
        /// without triggering the final OnDisconnection event which we don't need in this case
        /// </summary>
        public static Action ManagedSocketDisconnectAndReconnect(SmartFox smartfox)
        {
            // RuntimeException here is the Boo runtime type imported above, not a System
            // exception, so callers catching specific System exceptions will not see it.
            if (!smartfox.Version.Equals(LAST_SUPPORTED_VERSION))
                throw new RuntimeException(string.Format("Please review this code after updating the smartfox libraries: supported {0} current {1}", LAST_SUPPORTED_VERSION, smartfox.Version));
            // Initialize reflection stuff if needed
            InitSocketClientInfo(smartfox);
            // temporarily suppress user retry initiation until the end of this method, when all the preparations will be complete
            double prevvalue = (double)_reconnectionDelayMillisField.GetValue(smartfox.SocketClient);
            // The cast above unboxes, so the field must hold exactly a double or
            // InvalidCastException is thrown. 60000 ms is one minute; the original value is
            // written back only after the retry timer has been stopped.
            _reconnectionDelayMillisField.SetValue(smartfox.SocketClient, 60000.0);
            // disconnect and ensure that currently set up retry timer (if any is disabled
            smartfox.SocketClient.Socket.Disconnect();
            // The timer is read after the socket disconnect, so whatever timer the client holds at
            // that point is the one halted; the field must hold a System.Timers.Timer for the cast
            // to succeed.
            var retryTimer = (System.Timers.Timer)_retryTimerField.GetValue(smartfox.SocketClient);
            retryTimer.Enabled = false;
            retryTimer.Stop();
            // restore delay setting value
            _reconnectionDelayMillisField.SetValue(smartfox.SocketClient, prevvalue);
            // return an action which will trigger reconnection through smartfox
            return () =>
            {
                // Nothing reconnects until the caller invokes the returned action, which may
                // happen any time later, after the delay has been restored. It calls the client's
                // retry handler with two null arguments and then sets the reconnection counter to
                // 1, in that order. The lambda captures smartfox, so it acts on that client's
                // SocketClient as it is when invoked.
                _onRetryConnectionEventMethod.Invoke(smartfox.SocketClient, new object[] { null, null });
                _reconnCounterField.SetValue(smartfox.SocketClient, 1);
            };
        }
        /// <summary>
        /// Runs the keyed getter and reports whether it returned normally. res is assigned only on
        /// success, so a caller that passes its default by ref gets it back unchanged on failure.
        /// </summary>
        public static bool TryGet<K, T>(K key, Func<K, T> f, ref T res)
        {
            try
            {
                res = f(key);
                return true;
            }
            catch
            {
                // Every exception type is swallowed here and only logged at debug level with the
                // target type name and the key. PSLog.D returns a logging delegate, which is then
                // called with the formatted text.
                PSLog.D(CommonLogCategories.SmartFox)(PSLog.Format("Error getting {0} value: {1}", typeof(T).Name, key));
                return false;
            }
        }
        /// <summary>
        /// Keyless form used for Variable getters; same contract as the keyed overload, with res
        /// written only when f returns without throwing.
        /// </summary>
        public static bool TryGet<T>(Func<T> f, ref T res)
        {
            try
            {
                res = f();
                return true;
            }
            catch
            {
                PSLog.D(CommonLogCategories.SmartFox)(PSLog.Format("Error getting {0}", typeof(T).Name));
                return false;
            }
        }

        //SmartFoxObjects
        #region Variable
        public static bool TryGetInt(Variable obj, ref int res)
        {
            // A null Variable fails without calling a getter and without logging. Otherwise only
            // GetIntValue is tried, with no fallback to other types.
            if (obj == null)
                return false;
            int value = 0;
            if (TryGet(obj.GetIntValue, ref value))
                res = value;
            else
                return false;
            return true;
        }
        /// <summary>
        /// Passing null as defaultValue lets a caller tell a failed read from a real value: a null
        /// Variable gives null, while one whose GetIntValue returns 0 gives 0.
        /// </summary>
        public static int? GetInt(Variable obj, int? defaultValue)
        {
            int value = 0;
            return TryGetInt(obj, ref value) ? value : defaultValue;
        }
        /// <summary>
        /// Overload resolution picks this form for a plain int default, e.g. GetInt(v, 5), and the
        /// nullable form for GetInt(v, null).
        /// </summary>
        public static int GetInt(Variable obj, int defaultValue)
        {
            int value = 0;
            return TryGetInt(obj, ref value) ? value : defaultValue;
        }
        //Bool
        public static bool TryGetBool(Variable obj, ref bool res)
        {
            // Same pattern as TryGetInt for Variable: null fails silently, and only GetBoolValue
            // is attempted.
            if (obj == null)
                return false;
            bool value = false;
            if (TryGet(obj.GetBoolValue, ref value))
                res = value;
            else
                return false;
            return true;
        }
        public static bool? GetBool(Variable obj, bool? defaultValue)
        {
            bool value = false;
            return TryGetBool(obj, ref value) ? value : defaultValue;
        }
        public static bool GetBool(Variable obj, bool defaultValue)
        {
            bool value = false;
            return TryGetBool(obj, ref value) ? value : defaultValue;
        }
        //Double
        public static bool TryGetDouble(Variable obj, ref double res)
        {
            // Only GetDoubleValue is tried for a Variable; unlike the ISFSObject reader there is
            // no float fallback.
            if (obj == null)
                return false;
            double value = 0.0;
            if (TryGet(obj.GetDoubleValue, ref value))
                res = value;
            else
                return false;
            return true;
        }
        public static double? GetDouble(Variable obj, double? defaultValue)
        {
            double value = 0.0;
            return TryGetDouble(obj, ref value) ? value : defaultValue;
        }
        public static double GetDouble(Variable obj, double defaultValue)
        {
            double value = 0.0;
            return TryGetDouble(obj, ref value) ? value : defaultValue;
        }
        //String
        public static bool TryGetString(Variable obj, ref string res)
        {
            // res stays as the caller left it unless GetStringValue returns normally.
            if (obj == null)
                return false;
            string value = null;
            if (TryGet(obj.GetStringValue, ref value))
                res = value;
            else
                return false;
            return true;
        }
        public static string GetString(Variable obj, string defaultValue)
        {
            string value = null;
            return TryGetString(obj, ref value) ? value : defaultValue;
        }
        //Array
        public static bool TryGetArray(Variable obj, ref ISFSArray res)
        {
            // Only GetSFSArrayValue is tried; a getter exception is logged and reported as false.
            if (obj == null)
                return false;
            ISFSArray value = null;
            if (TryGet(obj.GetSFSArrayValue, ref value))
                res = value;
            else
                return false;
            return true;
        }
        public static ISFSArray GetArray(Variable obj, ISFSArray defaultValue)
        {
            ISFSArray value = null;
            return TryGetArray(obj, ref value) ? value : defaultValue;
        }
        //Object
        public static bool TryGetObject(Variable obj, ref ISFSObject res)
        {
            // Only GetSFSObjectValue is tried; a getter exception is logged and reported as false.
            if (obj == null)
                return false;
            ISFSObject value = null;
            if (TryGet(obj.GetSFSObjectValue, ref value))
                res = value;
            else
                return false;
            return true;
        }
        public static ISFSObject GetObject(Variable obj, ISFSObject defaultValue)
        {
            ISFSObject value = null;
            return TryGetObject(obj, ref value) ? value : defaultValue;
        }
        #endregion

        #region ISFSObject
        //Long
        public static bool TryGetLong(ISFSObject obj, string key, ref long res)
        {
            // A null object or missing key fails before any getter runs, so nothing is logged for
            // absent data.
            if (obj == null || !obj.ContainsKey(key))
                return false;
            byte byteValue = 0;
            int intValue = 0;
            long longValue = 0;
            // Tries long, then int, then byte; each getter that throws logs one debug line and
            // falls through. E.g. if GetLong and GetInt throw and GetByte returns 7, res becomes
            // 7L after two log lines. int and byte widen into long without loss.
            if (TryGet(key, obj.GetLong, ref longValue))
                res = longValue;
            else if (TryGet(key, obj.GetInt, ref intValue))
                res = intValue;
            else if (TryGet(key, obj.GetByte, ref byteValue))
                res = byteValue;
            else
                return false;
            return true;
        }
        public static bool TryGetInt(ISFSObject obj, string key, ref int res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;
            byte byteValue = 0;
            int intValue = 0;
            long longValue = 0;
            // Order is int, byte, long. Convert.ToInt32 throws OverflowException when the long
            // lies outside int range, e.g. 3000000000, and because it runs outside TryGet that
            // exception reaches the caller and every GetInt overload built on this method.
            if (TryGet(key, obj.GetInt, ref intValue))
                res = intValue;
            else if (TryGet(key, obj.GetByte, ref byteValue))
                res = byteValue;
            else if (TryGet(key, obj.GetLong, ref longValue))
                res = Convert.ToInt32(longValue);
            else
                return false;
            return true;
        }
        //Short
        public static bool TryGetShort(ISFSObject obj, string key, ref short res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;
            short value = 0;
            // Only GetShort is tried, with no widening from byte and no narrowing from int or
            // long.
            if (TryGet(key, obj.GetShort, ref value))
                res = value;
            else
                return false;
            return true;
        }
        //Byte
        public static bool TryGetByte(ISFSObject obj, string key, ref byte res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;
            byte byteValue = 0;
            int intValue = 0;
            long longValue = 0;
            // Order is byte, long, int. Convert.ToByte throws OverflowException for anything
            // outside 0 to 255, such as 300 or -1, and that call sits outside the TryGet wrapper.
            if (TryGet(key, obj.GetByte, ref byteValue))
                res = byteValue;
            else if (TryGet(key, obj.GetLong, ref longValue))
                res = Convert.ToByte(longValue);
            else if (TryGet(key, obj.GetInt, ref intValue))
                res = Convert.ToByte(intValue);
            else
                return false;
            return true;
        }
        //Bool
        public static bool TryGetBoolean(ISFSObject obj, string key, ref bool res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;
            bool value = false;
            int intValue = 0;
            // Falls back to the whole TryGetInt chain and treats any nonzero as true: 2 gives
            // true, 0 gives false. A failed GetBool logs one line before the fallback, and
            // TryGetInt may log up to three more.
            if (TryGet(key, obj.GetBool, ref value))
                res = value;
            else if (TryGetInt(obj, key, ref intValue))
                res = intValue != 0;
            else
                return false;
            return true;
        }
        //Double
        public static bool TryGetDouble(ISFSObject obj, string key, ref double res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;
            float floatValue = 0.0F;
            double doubleValue = 0.0;
            // double first, then float; a float widens exactly into double, e.g. 0.5f gives 0.5.
            if (TryGet(key, obj.GetDouble, ref doubleValue))
                res = doubleValue;
            else if (TryGet(key, obj.GetFloat, ref floatValue))
                res = floatValue;
            else
                return false;
            return true;
        }
        //Float
        public static bool TryGetFloat(ISFSObject obj, string key, ref float res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;
            float floatValue = 0.0F;
            double doubleValue = 0.0;
            // float first, then a double narrowed by Convert.ToSingle, which rounds to the nearest
            // float, so precision beyond float's is lost.
            if (TryGet(key, obj.GetFloat, ref floatValue))
                res = floatValue;
            else if (TryGet(key, obj.GetDouble, ref doubleValue))
                res = Convert.ToSingle(doubleValue);
            else
                return false;
            return true;
        }


        //Types
        public static bool GetBool(ISFSObject obj, string key, bool defaultValue)
        {
            // Each Get overload pairs with one TryGetX method and returns defaultValue whenever it
            // reports failure; the nullable forms accept null as the default.
            bool value = false;
            return TryGetBoolean(obj, key, ref value) ? value : defaultValue;
        }
        public static bool? GetBool(ISFSObject obj, string key, bool? defaultValue)
        {
            bool value = false;
            return TryGetBoolean(obj, key, ref value) ? value : defaultValue;
        }
        public static byte GetByte(ISFSObject obj, string key, byte defaultValue)
        {
            byte value = 0;
            return TryGetByte(obj, key, ref value) ? value : defaultValue;
        }
        public static byte? GetByte(ISFSObject obj, string key, byte? defaultValue)
        {
            byte value = 0;
            return TryGetByte(obj, key, ref value) ? value : defaultValue;
        }
        public static int GetInt(ISFSObject obj, string key, int defaultValue)
        {
            int value = 0;
            return TryGetInt(obj, key, ref value) ? value : defaultValue;
        }
        public static int? GetInt(ISFSObject obj, string key, int? defaultValue)
        {
            int value = 0;
            return TryGetInt(obj, key, ref value) ? value : defaultValue;
        }
        public static short GetShort(ISFSObject obj, string key, short defaultValue)
        {
            short value = 0;
            return TryGetShort(obj, key, ref value) ? value : defaultValue;
        }
        public static short? GetShort(ISFSObject obj, string key, short? defaultValue)
        {
            short value = 0;
            return TryGetShort(obj, key, ref value) ? value : defaultValue;
        }
        public static long GetLong(ISFSObject obj, string key, long defaultValue)
        {
            long value = 0;
            return TryGetLong(obj, key, ref value) ? value : defaultValue;
        }
        public static long? GetLong(ISFSObject obj, string key, long? defaultValue)
        {
            long value = 0;
            return TryGetLong(obj, key, ref value) ? value : defaultValue;
        }
        public static float GetFloat(ISFSObject obj, string key, float defaultValue)
        {
            float value = 0.0F;
            return TryGetFloat(obj, key, ref value) ? value : defaultValue;
        }
        public static float? GetFloat(ISFSObject obj, string key, float? defaultValue)
        {
            float value = 0.0F;
            return TryGetFloat(obj, key, ref value) ? value : defaultValue;
        }
        public static double GetDouble(ISFSObject obj, string key, double defaultValue)
        {
            double value = 0.0;
            return TryGetDouble(obj, key, ref value) ? value : defaultValue;
        }
        public static double? GetDouble(ISFSObject obj, string key, double? defaultValue)
        {
            double value = 0.0;
            return TryGetDouble(obj, key, ref value) ? value : defaultValue;
        }
        // Strings
        public static string GetString(ISFSObject obj,string key,string defaultValue)
        {
            // defaultValue doubles as the output slot: TryGet overwrites it only when GetUtfString
            // returns normally, so a null object, missing key or throwing getter all return the
            // caller's default.
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet(key, obj.GetUtfString, ref defaultValue);
            return defaultValue;
        }
        public static ByteArray GetByteArray(ISFSObject obj, string key, ByteArray defaultValue)
        {
            // Same ref-default pattern as GetString; only the single typed array getter is tried,
            // with no element conversion.
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet(key, obj.GetByteArray, ref defaultValue);
            return defaultValue;
        }
        public static int[] GetIntArray(ISFSObject obj, string key, int[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet(key, obj.GetIntArray, ref defaultValue);
            return defaultValue;
        }
        public static short[] GetShortArray(ISFSObject obj, string key, short[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet(key, obj.GetShortArray, ref defaultValue);
            return defaultValue;
        }
        public static long[] GetLongArray(ISFSObject obj, string key, long[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet(key, obj.GetLongArray, ref defaultValue);
            return defaultValue;
        }
        public static float[] GetFloatArray(ISFSObject obj, string key, float[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet(key, obj.GetFloatArray, ref defaultValue);
            return defaultValue;
        }
        public static double[] GetDoubleArray(ISFSObject obj, string key, double[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet(key, obj.GetDoubleArray, ref defaultValue);
            return defaultValue;
        }
        public static string[] GetStringArray(ISFSObject obj, string key, string[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet(key, obj.GetUtfStringArray, ref defaultValue);
            return defaultValue;
        }
        public static ISFSArray GetSfsArray(ISFSObject obj, string key, ISFSArray defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            // GetSfsArray and GetArray both read through GetSFSArray with the same checks, so they
            // return the same result for the same input.
            TryGet(key, obj.GetSFSArray, ref defaultValue);
            return defaultValue;
        }
        public static bool[] GetBoolArray(ISFSObject obj, string key, bool[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet(key, obj.GetBoolArray, ref defaultValue);
            return defaultValue;
        }
        public static ISFSObject GetObject(ISFSObject obj, string key, ISFSObject defaultValue)
        {
            // Missing key or null object returns the default without calling GetSFSObject.
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet(key, obj.GetSFSObject, ref defaultValue);
            return defaultValue;
        }
        public static ISFSArray GetArray(ISFSObject obj, string key, ISFSArray defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet(key, obj.GetSFSArray, ref defaultValue);
            return defaultValue;
        }
        #endregion

        #region ISFSArray
        //Long
        public static bool TryGetLong(ISFSArray arr, int index, ref long res)
        {
            // Only null is checked, with no index bounds check; whatever a getter throws for a bad
            // index is caught by TryGet and treated like a type mismatch.
            if (arr == null)
                return false;
            var byteValue = (byte)0;
            var intValue = 0;
            var longValue = 0L;
            // Same long, int, byte order as the ISFSObject version, with int and byte widening
            // into long.
            if (TryGet(index, arr.GetLong, ref longValue))
                res = longValue;
            else if (TryGet(index, arr.GetInt, ref intValue))
                res = intValue;
            else if (TryGet(index, arr.GetByte, ref byteValue))
                res = byteValue;
            else
                return false;
            return true;
        }
        //Integer
        public static bool TryGetInt(ISFSArray arr, int index, ref int res)
        {
            if (arr == null)
                return false;
            var byteValue = (byte)0;
            var intValue = 0;
            var longValue = 0L;
            // Same int, byte, long order as the ISFSObject version; Convert.ToInt32 of an
            // out-of-range long throws OverflowException outside TryGet and reaches the caller.
            if (TryGet(index, arr.GetInt, ref intValue))
                res = intValue;
            else if (TryGet(index, arr.GetByte, ref byteValue))
                res = byteValue;
            else if (TryGet(index, arr.GetLong, ref longValue))
                res = Convert.ToInt32(longValue);
            else
                return false;
            return true;
        }
        public static bool TryGetShort(ISFSArray arr, int index, ref short res)
        {
            if (arr == null)
                return false;
            var shortValue = (short)0;
            // Only GetShort is tried for the element; other integer widths fail.
            if (TryGet(index, arr.GetShort, ref shortValue))
                res = shortValue;
            else
                return false;
            return true;
        }
        public static bool TryGetByte(ISFSArray arr, int index, ref byte res)
        {
            if (arr == null)
                return false;
            var byteValue = (byte)0;
            var intValue = 0;
            var longValue = 0L;
            // Byte first, then long, then int; Convert.ToByte throws OverflowException for values
            // outside 0 to 255, outside the TryGet wrapper.
            if (TryGet(index, arr.GetByte, ref byteValue))
                res = byteValue;
            else if (TryGet(index, arr.GetLong, ref longValue))
                res = Convert.ToByte(longValue);
            else if (TryGet(index, arr.GetInt, ref intValue))
                res = Convert.ToByte(intValue);
            else
                return false;
            return true;
        }
        public static bool TryGetBoolean(ISFSArray arr, int index, ref bool res)
        {
            if (arr == null)
                return false;
            var boolValue = false;
            var intValue = 0;
            // Falls back to TryGetInt on the same index, so any nonzero integer element reads as
            // true.
            if (TryGet(index, arr.GetBool, ref boolValue))
                res = boolValue;
            else if (TryGetInt(arr, index, ref intValue))
                res = intValue != 0;
            else
                return false;
            return true;
        }
        public static bool TryGetFloat(ISFSArray arr, int index, ref float res)
        {
            if (arr == null)
                return false;
            var floatValue = 0.0F;
            var doubleValue = 0.0;
            // float first, then double rounded by Convert.ToSingle to the nearest float.
            if (TryGet(index, arr.GetFloat, ref floatValue))
                res = floatValue;
            else if (TryGet(index, arr.GetDouble, ref doubleValue))
                res = Convert.ToSingle(doubleValue);
            else
                return false;
            return true;
        }
        public static bool TryGetDouble(ISFSArray arr, int index, ref double res)
        {
            if (arr == null)
                return false;
            var floatValue = 0.0F;
            var doubleValue = 0.0;
            // double first, then float, which widens exactly.
            if (TryGet(index, arr.GetDouble, ref doubleValue))
                res = doubleValue;
            else if (TryGet(index, arr.GetFloat, ref floatValue))
                res = floatValue;
            else
                return false;
            return true;
        }
        
        //Types
        public static bool GetBool(ISFSArray arr,int index, bool defaultValue)
        {
            // As with the ISFSObject forms, each Get overload returns defaultValue whenever the
            // matching TryGetX reports failure.
            bool value = false;
            return TryGetBoolean(arr, index, ref value) ? value : defaultValue;
        }
        public static bool? GetBool(ISFSArray arr, int index, bool? defaultValue)
        {
            bool value = false;
            return TryGetBoolean(arr, index, ref value) ? value : defaultValue;
        }
        public static byte GetByte(ISFSArray arr, int index, byte defaultValue)
        {
            byte value = 0;
            return TryGetByte(arr, index, ref value) ? value : defaultValue;
        }
        public static byte? GetByte(ISFSArray arr, int index, byte? defaultValue)
        {
            byte value = 0;
            return TryGetByte(arr, index, ref value) ? value : defaultValue;
        }
        public static int GetInt(ISFSArray arr, int index, int defaultValue)
        {
            int value = 0;
            return TryGetInt(arr, index, ref value) ? value : defaultValue;
        }
        public static int? GetInt(ISFSArray arr, int index, int? defaultValue)
        {
            int value = 0;
            return TryGetInt(arr, index, ref value) ? value : defaultValue;
        }
        public static short GetShort(ISFSArray arr, int index, short defaultValue)
        {
            short value = 0;
            return TryGetShort(arr, index, ref value) ? value : defaultValue;
        }
        public static short? GetShort(ISFSArray arr, int index, short? defaultValue)
        {
            short value = 0;
            return TryGetShort(arr, index, ref value) ? value : defaultValue;
        }
        public static long GetLong(ISFSArray arr, int index, long defaultValue)
        {
            long value = 0;
            return TryGetLong(arr, index, ref value) ? value : defaultValue;
        }
        public static long? GetLong(ISFSArray arr, int index, long? defaultValue)
        {
            long value = 0;
            return TryGetLong(arr, index, ref value) ? value : defaultValue;
        }
        public static float GetFloat(ISFSArray arr, int index, float defaultValue)
        {
            float value = 0.0F;
            return TryGetFloat(arr, index, ref value) ? value : defaultValue;
        }
        public static float? GetFloat(ISFSArray arr, int index, float? defaultValue)
        {
            float value = 0.0F;
            return TryGetFloat(arr, index, ref value) ? value : defaultValue;
        }
        public static double GetDouble(ISFSArray arr, int index, double defaultValue)
        {
            double value = 0.0;
            return TryGetDouble(arr, index, ref value) ? value : defaultValue;
        }
        public static double? GetDouble(ISFSArray arr, int index, double? defaultValue)
        {
            double value = 0.0;
            return TryGetDouble(arr, index, ref value) ? value : defaultValue;
        }
        // Strings
        public static string GetString(ISFSArray arr, int index, string defaultValue)
        {
            // The array reference is the only thing checked; the default is passed by ref and
            // comes back unchanged if GetUtfString throws.
            if (arr == null)
                return defaultValue;
            TryGet(index, arr.GetUtfString, ref defaultValue);
            return defaultValue;
        }
        public static ByteArray GetByteArray(ISFSArray arr, int index, ByteArray defaultValue)
        {
            if (arr == null)
                return defaultValue;
            TryGet(index, arr.GetByteArray, ref defaultValue);
            return defaultValue;
        }
        public static int[] GetIntArray(ISFSArray arr, int index, int[] defaultValue)
        {
            if (arr == null)
                return defaultValue;
            TryGet(index, arr.GetIntArray, ref defaultValue);
            return defaultValue;
        }
        public static long[] GetLongArray(ISFSArray arr, int index, long[] defaultValue)
        {
            if (arr == null)
                return defaultValue;
            TryGet(index, arr.GetLongArray, ref defaultValue);
            return defaultValue;
        }
        public static float[] GetFloatArray(ISFSArray arr, int index, float[] defaultValue)
        {
            if (arr == null)
                return defaultValue;
            TryGet(index, arr.GetFloatArray, ref defaultValue);
            return defaultValue;
        }
        public static double[] GetDoubleArray(ISFSArray arr, int index, double[] defaultValue)
        {
            if (arr == null)
                return defaultValue;
            TryGet(index, arr.GetDoubleArray, ref defaultValue);
            return defaultValue;
        }
        public static string[] GetStringArray(ISFSArray arr, int index, string[] defaultValue)
        {
            if (arr == null)
                return defaultValue;
            TryGet(index, arr.GetUtfStringArray, ref defaultValue);
            return defaultValue;
        }
        /// <summary>
        /// Same ref-default pattern: a throwing GetSFSObject leaves defaultValue as the result.
        /// </summary>
        public static ISFSObject GetObject(ISFSArray arr, int index, ISFSObject defaultValue)
        {
            if (arr == null)
                return defaultValue;
            TryGet(index, arr.GetSFSObject, ref defaultValue);
            return defaultValue;
        }
        public static ISFSArray GetArray(ISFSArray arr, int index, ISFSArray defaultValue)
        {
            if (arr == null)
                return defaultValue;
            TryGet(index, arr.GetSFSArray, ref defaultValue);
            return defaultValue;
        }
        #endregion
    }
}
