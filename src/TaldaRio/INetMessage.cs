/*
 * A network message converted to and from a byte array.
 */
namespace TaldaRio {
	public interface INetMessage {
		byte[] Serialize();
		void Deserialize(byte[] bytes);
	}
}
