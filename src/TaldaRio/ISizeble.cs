/*
 * Reports an object's size as a long.
 */
namespace TaldaRio {
	public interface ISizeble {
		long GetSize();
	}
}
