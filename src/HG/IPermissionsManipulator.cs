using System.Collections.Generic;

namespace HG {
	/// <summary>
	/// Lists, removes and adds permissions, where adding takes raw text and returns an
	/// AddPermissionResult.
	/// </summary>
	public interface IPermissionsManipulator : ICollectionManipulator {
		IEnumerable<IPermissionInfo> GetAllPermissions();
		void RemovePermission(IPermissionInfo permission);
		AddPermissionResult AddPermission(string text);
	}
}
