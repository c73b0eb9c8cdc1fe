// Stand-in for Sfs2X.Entities.Data.ISFSArray (SmartFoxServer 2X client): a typed list.
using System.Collections;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
	/// <summary>
	/// Unlike the real ISFSArray, this stub has no typed adders such as AddInt and no element
	/// removal.
	/// </summary>
	public interface ISFSArray : ICollection
	{
		int Size();
		bool IsNull(int index);
		void Add(SFSDataWrapper val);
		SFSDataWrapper GetWrappedElementAt(int index);
		object GetElementAt(int index);
		string GetDump(bool format = true);
		string ToJson();
		bool GetBool(int index);
		byte GetByte(int index);
		short GetShort(int index);
		int GetInt(int index);
		long GetLong(int index);
		float GetFloat(int index);
		double GetDouble(int index);
		string GetUtfString(int index);
		ByteArray GetByteArray(int index);
		int[] GetIntArray(int index);
		long[] GetLongArray(int index);
		float[] GetFloatArray(int index);
		double[] GetDoubleArray(int index);
		string[] GetUtfStringArray(int index);
		ISFSArray GetSFSArray(int index);
		ISFSObject GetSFSObject(int index);
	}
}
