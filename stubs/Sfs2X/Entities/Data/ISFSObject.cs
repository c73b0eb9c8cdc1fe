// Stand-in for Sfs2X.Entities.Data.ISFSObject (SmartFoxServer 2X client): a typed key/value map.
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
	/// <summary>
	/// This stub has fewer members than the real ISFSObject, which also has puts such as
	/// PutBoolArray, PutByteArray and PutFloatArray, and element removal.
	/// </summary>
	public interface ISFSObject
	{
		bool ContainsKey(string key);
		bool IsNull(string key);
		string[] GetKeys();
		int Size();
		SFSDataWrapper GetData(string key);
		string GetDump(bool format = true);
		string ToJson();
		bool GetBool(string key);
		byte GetByte(string key);
		short GetShort(string key);
		int GetInt(string key);
		long GetLong(string key);
		float GetFloat(string key);
		double GetDouble(string key);
		string GetUtfString(string key);
		string GetText(string key);
		bool[] GetBoolArray(string key);
		ByteArray GetByteArray(string key);
		short[] GetShortArray(string key);
		int[] GetIntArray(string key);
		long[] GetLongArray(string key);
		float[] GetFloatArray(string key);
		double[] GetDoubleArray(string key);
		string[] GetUtfStringArray(string key);
		ISFSArray GetSFSArray(string key);
		ISFSArray GetSfsArray(string key);
		ISFSObject GetSFSObject(string key);
		void Put(string key, SFSDataWrapper val);
		void PutBool(string key, bool val);
		void PutByte(string key, byte val);
		void PutShort(string key, short val);
		void PutInt(string key, int val);
		void PutLong(string key, long val);
		void PutFloat(string key, float val);
		void PutDouble(string key, double val);
		void PutUtfString(string key, string val);
		void PutIntArray(string key, int[] val);
		void PutLongArray(string key, long[] val);
		void PutUtfStringArray(string key, string[] val);
		void PutSFSArray(string key, ISFSArray val);
		void PutSFSObject(string key, ISFSObject val);
	}
}
