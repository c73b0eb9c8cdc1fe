/*
 * Produces a copy of type T through GenerateCopy.
 */
namespace TaldaRio {
	public interface ICopyable<T> {
		T GenerateCopy();
	}

}
