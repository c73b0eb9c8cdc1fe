// Stand-in for Sfs2X.Util.ByteArray (SmartFoxServer 2X client): a byte buffer.
namespace Sfs2X.Util
{
	public class ByteArray
	{
		public byte[] Bytes { get; set; }
		public ByteArray(byte[] buf) { Bytes = buf; }
		public int Length => Bytes?.Length ?? 0;
	}
}
