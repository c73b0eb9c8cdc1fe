using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// A settings asset: one instance per type, loaded on first use from Resources/Settings/&lt;type name&gt;.
	/// GetInstance returns null when the asset is missing.
	/// </summary>
	public abstract class BaseSettings<T> : ScriptableObject where T : BaseSettings<T>
	{
		public const string SETTINGS_FOLDER = "Settings";

		private static T instance;

		public static T GetInstance()
		{
			if (instance == null)
			{
				instance = Resources.Load<T>(SETTINGS_FOLDER + "/" + typeof(T).Name);
				if (instance != null)
				{
					instance.OnLoad();
				}
			}
			return instance;
		}

		/// <summary>
		/// Called once the asset is loaded.
		/// </summary>
		protected virtual void OnLoad()
		{
		}
	}
}
