using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Helpers.CrossPlatform;
using static TaldaRio.UI.UITypes;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using UnityEngine;

public abstract class SFSObjectWrapper<T> : DataProvider where T : class
{
    private ISFSObject sfsObj;
    private Hashtable hashObj;
    public DataType WrapperType { get; private set; }

    public enum DataType
    {
        None,
        SmartFox,
        Hashtable
    }

    private string cachedDump;
    private string cachedJson;
    private Hashtable cachedHash;

    protected SFSObjectWrapper(object obj)
    {
        Refresh(obj);
    }

    public void Refresh(object obj = null)
    {
        sfsObj = new SFSObject();
        hashObj = new Hashtable();
        WrapperType = DataType.None;
        cachedDump = null;
        cachedJson = null;
        cachedHash = null;
        if (obj != null) InitObject(obj);
        UpdateObject();
    }

    protected void InitObject(object obj)
    {
        if (obj is ISFSObject)
        {
            sfsObj = obj as ISFSObject;
            WrapperType = DataType.SmartFox;
        }
        else if (obj is Hashtable)
        {
            hashObj = obj as Hashtable;
            WrapperType = DataType.Hashtable;
        }
        else if (obj is Hashable)
        {
            hashObj = (obj as Hashable).ToHash();
            WrapperType = DataType.Hashtable;
        }
        else if (obj is string)
        {
            string str = obj as string;
            if (!string.IsNullOrEmpty(str))
            {
                hashObj = str.FromJSONString() ?? hashObj;
                WrapperType = DataType.Hashtable;
            }
        }
    }

    public virtual void UpdateObject()
    {
        cachedDump = null;
        cachedJson = null;
        cachedHash = null;
        SetDirty();
    }

    public string ToJson()
    {
        if (cachedJson == null)
        {
            switch (WrapperType)
            {
                case DataType.SmartFox:
                    cachedJson = sfsObj.ToJson();
                    break;
                case DataType.Hashtable:
                    cachedJson = hashObj.ToJSONString();
                    break;
                default:
                    cachedJson = "{}";
                    break;
            }
        }

        return cachedJson;
    }

    public Hashtable ToHash()
    {
        if (cachedHash == null)
        {
            switch (WrapperType)
            {
                case DataType.SmartFox:
                    cachedHash = sfsObj.ToHash();
                    break;
                case DataType.Hashtable:
                    cachedHash = hashObj.Clone() as Hashtable;
                    break;
                default:
                    cachedHash = new Hashtable();
                    break;
            }
        }

        return cachedHash;
    }

    public string GetDump()
    {
        if (cachedDump == null)
        {
            switch (WrapperType)
            {
                case DataType.SmartFox:
                    cachedDump = sfsObj.GetDump();
                    break;
                case DataType.Hashtable:
                    cachedDump = hashObj.ToJSONString();
                    break;
                default:
                    cachedDump = "{}";
                    break;
            }
        }

        return cachedDump;
    }

    public override string ToString()
    {
#if UNITY_2018_3_OR_NEWER
        return $"{typeof(T)} ({WrapperType}): {GetDump()}";
#else
        return string.Format("{0} ({1}): {2}", typeof(T).ToString(), WrapperType, GetDump());
#endif
    }

    public TEnum ParseTypeString<TEnum>(string prefix, string typeStr)
    {
        int prefixIndex = typeStr.IndexOf(prefix, StringComparison.Ordinal);
        int prefixStart = prefixIndex != -1 ? prefixIndex + prefix.Length : 0;
        string enumToParse = typeStr.Substring(prefixStart).Replace(".", string.Empty);
        try
        {
            return (TEnum)Enum.Parse(typeof(TEnum), enumToParse, true);
        }
        catch (ArgumentException)
        {
            return (TEnum)Enum.Parse(typeof(TEnum), "unkown", true);
        }
    }

    public static IEnumerable<T> EnumerateFromArray(ICollection array)
    {
        foreach (var item in array)
        {
            yield return CreateOrNull(item);
        }
    }

    public static List<T> CreateFromArray(ICollection array)
    {
        List<T> ret = new List<T>(array.Count);
        ret.AddRange(EnumerateFromArray(array));
        return ret;
    }

    public static List<List<T>> CreateFromMatrix(ICollection array)
    {
        List<List<T>> ret = new List<List<T>>(array.Count);
        foreach (var item in array)
        {
            if (item is ICollection)
            {
                ret.Add(CreateFromArray(item as ICollection));
            }
        }

        return ret;
    }

    public static T CreateOrNull(object obj) => obj != null ? (T)Activator.CreateInstance(typeof(T), new object[] { obj }) : default(T);

    public static T CreateOrEmpty(object obj) => obj != null ? (T)Activator.CreateInstance(typeof(T), new object[] { obj }) : (T)Activator.CreateInstance(typeof(T), new object[] { new SFSObject() });

    public static U CreateOrNull<U>(object obj) where U : class => SFSObjectWrapper<U>.CreateOrNull(obj);

    public static U CreateOrEmpty<U>(object obj) where U : class => SFSObjectWrapper<U>.CreateOrEmpty(obj);

    public static List<U> CreateFromArray<U>(ICollection array) where U : class => SFSObjectWrapper<U>.CreateFromArray(array);

    #region PROXYS AND SHORTCUTS

    public bool ContainsKey(string key)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.ContainsKey(key);
            case DataType.Hashtable:
                return hashObj.ContainsKey(key);
            default:
                return false;
        }
    }

    public string GetString(string key, string defaultValue = "")
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetString(key, defaultValue);
            case DataType.Hashtable:
                return hashObj.Get(key, defaultValue);
            default:
                return defaultValue;
        }
    }

    public bool GetBool(string key, bool defaultValue = false)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetBool(key, defaultValue);
            case DataType.Hashtable:
                return hashObj.Get(key, defaultValue);
            default:
                return defaultValue;
        }
    }

    public long GetLong(string key, long defaultValue = 0)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetLong(key, defaultValue);
            case DataType.Hashtable:
                return hashObj.Get(key, defaultValue);
            default:
                return defaultValue;
        }
    }

    public long? GetLong(string key, long? defaultValue)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetLong(key, defaultValue);
            case DataType.Hashtable:
                return hashObj.Get(key, defaultValue);
            default:
                return defaultValue;
        }
    }

    public int GetInt(string key, int defaultValue = 0)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetInt(key, defaultValue);
            case DataType.Hashtable:
                return hashObj.Get(key, defaultValue);
            default:
                return defaultValue;
        }
    }

    public int? GetInt(string key, int? defaultValue)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetInt(key, defaultValue);
            case DataType.Hashtable:
                return hashObj.Get(key, defaultValue);
            default:
                return defaultValue;
        }
    }

    public short GetShort(string key, short defaultValue)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetShort(key, defaultValue);
            case DataType.Hashtable:
                return hashObj.Get(key, defaultValue);
            default:
                return defaultValue;
        }
    }

    public byte GetByte(string key, byte defaultValue = 0)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetByte(key, defaultValue);
            case DataType.Hashtable:
                return hashObj.Get(key, defaultValue);
            default:
                return defaultValue;
        }
    }

    public double GetDouble(string key, double defaultValue = 0)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetDouble(key, defaultValue);
            case DataType.Hashtable:
                return hashObj.Get(key, defaultValue);
            default:
                return defaultValue;
        }
    }

    public float GetFloat(string key, float defaultValue)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetFloat(key, defaultValue);
            case DataType.Hashtable:
                return hashObj.Get(key, defaultValue);
            default:
                return defaultValue;
        }
    }

    public object GetObject(string key, object defaultValue = null)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetObject(key, defaultValue as ISFSObject);
            case DataType.Hashtable:
                return hashObj.GetHash(key, defaultValue as Hashtable);
            default:
                return defaultValue;
        }
    }

    public Color GetColor(string key, Color defaultValue)
    {
        string colorStr = GetString(key, null);
        return !string.IsNullOrEmpty(colorStr) ? colorStr.HexToColor(defaultValue) : defaultValue;
    }

    public EnumType GetEnum<EnumType>(string key, EnumType defaultValue)
    {
        return GetInt(key, Convert.ToInt32(defaultValue)).ToEnum<EnumType>();
    }

    public EnumType GetEnumStr<EnumType>(string key, EnumType defaultValue)
    {
        return GetString(key, Convert.ToString(defaultValue)).ToEnum<EnumType>();
    }

    public EnumType GetEnumFromStr<EnumType>(string key, EnumType defaultValue)
    {
        string str = GetString(key, null);
        return !StringUtils.IsValid(str) ? defaultValue : Utils.EnumFromStringSafe<EnumType>(str);
    }

    public EnumType[] GetEnumArrayFromStrArray<EnumType>(string key, EnumType[] defaultValue)
    {
        string[] arrayStr = GetStringArray(key, null);
        if (arrayStr == null)
        {
            return defaultValue;
        }
        try
        {
            List<EnumType> result = new List<EnumType>();
            arrayStr.ForEach(str => result.Add(Utils.EnumFromString<EnumType>(str)));
            return result.ToArray();
        }
        catch
        {
            return defaultValue;
        }
    }

    public Hashtable GetHash(string key, Hashtable defaultValue)
    {
        if (WrapperType == DataType.SmartFox)
        {
            ISFSObject obj = sfsObj.GetObject(key, null);
            return obj != null ? obj.ToHash() : defaultValue;
        }
        return hashObj.GetHash(key, defaultValue);
    }

    public ICollection GetCollection(string key, ICollection defaultValue = null)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetArray(key, defaultValue as ISFSArray);
            case DataType.Hashtable:
                return hashObj.GetList(key, defaultValue as ArrayList);
            default:
                return defaultValue;
        }
    }

    public ISFSArray GetSfsArray(string key, ISFSArray defaultValue)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetArray(key, defaultValue);
            case DataType.Hashtable:
            default:
                return defaultValue;
        }
    }

    public int[] GetIntArray(string key, int[] defaultValue)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetIntArray(key, defaultValue);
            case DataType.Hashtable:
                ArrayList intList = hashObj.GetList(key);
                if (intList != null) return intList.ToArray<int>();
                break;
        }

        return defaultValue;
    }

    public long[] GetLongArray(string key, long[] defaultValue)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetLongArray(key, defaultValue);
            case DataType.Hashtable:
                ArrayList longList = hashObj.GetList(key);
                if (longList != null) return longList.ToArray<long>();
                break;
        }

        return defaultValue;
    }

    public float[] GetFloatArray(string key, float[] defaultValue)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetFloatArray(key, defaultValue);
            case DataType.Hashtable:
                ArrayList intList = hashObj.GetList(key);
                if (intList != null) return intList.ToArray<float>();
                break;
        }

        return defaultValue;
    }

    public float[][] GetMatrixFloatArray(string key)
    {
        ISFSArray arrResult = GetSfsArray(key, new SFSArray());
        float[][] ret = new float[arrResult.Count][];
        for (int i = 0; i < arrResult.Count; i++)
        {
            ret[i] = arrResult.GetFloatArray(i);
        }

        return ret;
    }

    public string[] GetStringArray(string key, string[] defaultValue)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetStringArray(key, defaultValue);
            case DataType.Hashtable:
                ArrayList stringList = hashObj.GetList(key);
                if (stringList != null) return stringList.ToArray<string>();
                break;
        }

        return defaultValue;
    }

    public string[] GetStringArray2(string key, string[] defaultValue)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                ISFSArray sfsArrTmp = sfsObj.GetSfsArray(key);
                if (sfsArrTmp == null)
                {
                    return defaultValue;
                }
                else
                {
                    string[] retVal = new string[sfsArrTmp.Count];
                    for (int i = 0; i < sfsArrTmp.Count; i++)
                    {
                        retVal[i] = sfsArrTmp.GetUtfString(i);
                    }

                    return retVal;
                }

            case DataType.Hashtable:
                ArrayList stringList = hashObj.GetList(key);
                if (stringList != null) return stringList.ToArray<string>();
                break;
        }

        return defaultValue;
    }

    public byte[] GetByteArray(string key, byte[] defaultValue)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                return sfsObj.GetByteArray(key, new ByteArray(defaultValue)).Bytes;
            case DataType.Hashtable:
                ArrayList byteList = hashObj.GetList(key);
                if (byteList != null) return byteList.ToArray<byte>();
                break;
        }

        return defaultValue;
    }

    public void SetBool(string key, bool value)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                sfsObj.PutBool(key, value);
                break;
            case DataType.Hashtable:
                hashObj[key] = value;
                break;
        }

        UpdateObject();
    }

    public void SetInt(string key, int value)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                sfsObj.PutInt(key, value);
                break;
            case DataType.Hashtable:
                hashObj[key] = value;
                break;
        }

        UpdateObject();
    }

    public void SetLong(string key, long value)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                sfsObj.PutLong(key, value);
                break;
            case DataType.Hashtable:
                hashObj[key] = value;
                break;
        }

        UpdateObject();
    }

    public void SetByte(string key, byte value)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                sfsObj.PutByte(key, value);
                break;
            case DataType.Hashtable:
                hashObj[key] = value;
                break;
        }

        UpdateObject();
    }

    public void SetFloat(string key, float value)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                sfsObj.PutFloat(key, value);
                break;
            case DataType.Hashtable:
                hashObj[key] = value;
                break;
        }

        UpdateObject();
    }

    public void SetDouble(string key, double value)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                sfsObj.PutDouble(key, value);
                break;
            case DataType.Hashtable:
                hashObj[key] = value;
                break;
        }

        UpdateObject();
    }

    public void SetString(string key, string value)
    {
        switch (WrapperType)
        {
            case DataType.SmartFox:
                sfsObj.PutUtfString(key, value);
                break;
            case DataType.Hashtable:
                hashObj[key] = value;
                break;
        }

        UpdateObject();
    }

    public void SetEnum<EnumType>(string key, EnumType value)
    {
        SetInt(key, Convert.ToInt32(value));
    }

    public void SetColor(string key, Color value)
    {
        SetString(key, value.ColorToHex());
    }
    #endregion

    #region EQUAL IMPLEMENTATION

    public override bool Equals(object obj)
    {
        if (!(obj is SFSObjectWrapper<T>)) return false;
        return Equals((SFSObjectWrapper<T>)obj);
    }


    public bool Equals(ISFSObject other)
    {
        return WrapperType == DataType.SmartFox && sfsObj.Equals(other);
    }


    public bool Equals(Hashtable other)
    {
        return WrapperType == DataType.Hashtable && hashObj.Equals(other);
    }


    public bool Equals(SFSObjectWrapper<T> other)
    {
        return Equals(sfsObj, other.sfsObj) && Equals(hashObj, other.hashObj) && WrapperType == other.WrapperType;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            int hashCode = sfsObj == null ? 0 : sfsObj.GetHashCode();
            hashCode = (hashCode * 397) ^ (hashObj == null ? 0 : hashObj.GetHashCode());
            hashCode = (hashCode * 397) ^ (int)WrapperType;
            return hashCode;
        }
    }

    #endregion

}
