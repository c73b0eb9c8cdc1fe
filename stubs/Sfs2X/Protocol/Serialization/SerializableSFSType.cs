// Stand-in for Sfs2X.Protocol.Serialization.SerializableSFSType (SmartFoxServer 2X client): marker for classes sent as SFS data.
namespace Sfs2X.Protocol.Serialization
{
	public interface SerializableSFSType { }
}
