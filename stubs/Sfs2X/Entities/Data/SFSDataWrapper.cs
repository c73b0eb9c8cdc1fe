// Stand-in for Sfs2X.Entities.Data.SFSDataWrapper (SmartFoxServer 2X client): a value with its type code.
namespace Sfs2X.Entities.Data
{
	public class SFSDataWrapper
	{
		public int Type { get; }
		public object Data { get; }
		public SFSDataWrapper(int type, object data) { Type = type; Data = data; }
		public SFSDataWrapper(SFSDataType type, object data) : this((int)type, data) { }
	}
}
