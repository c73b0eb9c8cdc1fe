using UnityEngine;

namespace TaldaRio.Extensions
{
	public static class PersistentExt
	{
		/// <summary>
		/// Keeps the object alive across scene loads. Only a root object can outlive its scene, so
		/// the object is taken out of its parent first.
		/// </summary>
		public static void MakePersistent(this GameObject go)
		{
			go.transform.SetParent(null);
			Object.DontDestroyOnLoad(go);
		}

		public static void MakePersistent(this Component component)
		{
			component.gameObject.MakePersistent();
		}
	}
}
