// Stand-in for Sfs2X.Entities.Variables (SmartFoxServer 2X client): Variable, UserVariable, RoomVariable, VariableType.
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Variables
{
	public enum VariableType { NULL, BOOL, INT, DOUBLE, STRING, OBJECT, ARRAY }

	public interface Variable
	{
		string Name { get; }
		VariableType Type { get; }
		object Value { get; }
		bool GetBoolValue();
		int GetIntValue();
		double GetDoubleValue();
		string GetStringValue();
		ISFSObject GetSFSObjectValue();
		ISFSArray GetSFSArrayValue();
		bool IsNull();
	}

	public interface UserVariable : Variable { }

	public interface RoomVariable : Variable { }
}
