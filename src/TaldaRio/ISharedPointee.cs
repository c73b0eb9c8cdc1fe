/*
 * A sized shared object with a shared hash, a validity check and a disposal hook.
 */
namespace TaldaRio {
	public interface ISharedPointee : ISizeble {
		void OnDisposed();
		int GetSharedHash();
		bool IsValid();
	}
}
