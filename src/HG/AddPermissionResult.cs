/*
 * The result of adding a permission: added, already present, or invalid.
 */
namespace HG {
	public enum AddPermissionResult {
		OK,
		AlreadyExists,
		Invalid
	}
}
