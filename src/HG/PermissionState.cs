/*
 * Permission request states, numbered 0 to 3, from NotRequested to Granted.
 */
namespace HG {
	public enum PermissionState {
		NotRequested		= 0,
		DeniedOnce			= 1,
		DeniedDontAskAgain	= 2,
		Granted				= 3,
	}
}
