using UnityEngine;

namespace HG {
	/// <summary>
	/// One permission, with its full and short names, description, flags, and an equality check
	/// against a name.
	/// </summary>
	public interface IPermissionInfo {
		string FullName { get; set; }
		bool IsDangerous { get; }
		string Description { get; set; }
		bool IsNormal { get; set; }

		string GetShortName();
		bool Equals(string name);
	}

}
