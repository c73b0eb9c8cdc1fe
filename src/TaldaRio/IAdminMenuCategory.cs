using UnityEngine;

namespace TaldaRio {
	/// <summary>
	/// An admin menu category with open and close hooks and access to its GameObject.
	/// </summary>
	public interface IAdminMenuCategory {
        void OnOpen();
        void OnClose();
        GameObject GetGameObject();
	}
}
