/*
 * Implemented by shouter banks tied to a bundle, and notified through OnBundleDestroyed.
 */
namespace TaldaRio {

	public interface IShouterBankFromBundle {
		void OnBundleDestroyed();
	}
}
