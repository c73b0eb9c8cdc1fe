/*
 * A pool of reference-type objects: take one with GetInstance and hand it back with Release.
 */
namespace TaldaRio {
	public interface ICachePool<T> where T: class {
		T GetInstance();
		void Release(T obj);
	}
}
