// Stand-in for Sfs2X.Entities.Variables.BaseVariable, SFSUserVariable and SFSRoomVariable (SmartFoxServer 2X client): a named typed value.
using System;
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Variables
{
	public abstract class BaseVariable : Variable
	{
		public string Name { get; }
		public VariableType Type { get; }
		public object Value { get; }

		protected BaseVariable(string name, object val)
		{
			Name = name;
			Value = val;
			Type = val switch
			{
				null => VariableType.NULL, bool => VariableType.BOOL, int => VariableType.INT, double => VariableType.DOUBLE,
				string => VariableType.STRING, ISFSObject => VariableType.OBJECT, ISFSArray => VariableType.ARRAY,
				_ => throw new ArgumentException("Unsupported variable type: " + val.GetType().Name)
			};
		}

		public bool GetBoolValue() => (bool)Value;
		public int GetIntValue() => (int)Value;
		public double GetDoubleValue() => (double)Value;
		public string GetStringValue() => (string)Value;
		public ISFSObject GetSFSObjectValue() => (ISFSObject)Value;
		public ISFSArray GetSFSArrayValue() => (ISFSArray)Value;
		public bool IsNull() => Type == VariableType.NULL;
		public override string ToString() => "[Var: " + Name + ", type: " + Type + ", value: " + Value + "]";
	}

	public class SFSUserVariable : BaseVariable, UserVariable
	{
		public SFSUserVariable(string name, object val) : base(name, val) { }
	}

	public class SFSRoomVariable : BaseVariable, RoomVariable
	{
		public SFSRoomVariable(string name, object val) : base(name, val) { }
	}
}
