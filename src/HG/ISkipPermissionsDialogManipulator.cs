namespace HG {
	/// <summary>
	/// Queries, adds and removes the marker that skips permission dialogs, with refresh
	/// notification inherited.
	/// </summary>
	public interface ISkipPermissionsDialogManipulator : ICollectionManipulator {
	    bool IsPermissionDialogsSkipped();
	    void RemoveSkipPermissionDialog();
	    void AddSkipPermissionDialog();
  	}
}
