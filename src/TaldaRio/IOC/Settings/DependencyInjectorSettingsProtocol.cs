/*
 * Declares the local settings group holding the injector's list of dependency bucket collections,
 * its change event, and the package asset type that stores it.
 */
namespace TaldaRio.IOC.Settings
{
	using TaldaRio.Settings;
	using System.Collections.Generic;
	using UnityEngine;
	
	/// <summary>
	/// Dependency injector changed event.
	/// </summary>
	public class DependencyInjectorSettingsChangedEvent : BaseSettingsChangedEvent<DependencyInjectorSettings>
	{
		public DependencyInjectorSettingsChangedEvent(string name, DependencyInjectorSettings value) : base(name, value) { }
	}

	/// <summary>
	/// Dependency injector settings.
	/// </summary>
	[Name("injector")]
	[Setting(isRemote:false)]
	[System.Serializable]
	public class DependencyInjectorSettings : SettingsGroup<DependencyInjectorSettings, DependencyInjectorSettingsChangedEvent>
	{
		/// <summary>
		/// Serialized by Unity and hashed under the key collections, so the list lives in the
		/// settings asset.
		/// </summary>
		[HashableField("collections", name:"Collections")]
		[SerializeField]
		private List<DependencyBucketCollection> collections;

		/// <summary>
		/// Reads through the group's shared Instance, so it reflects whichever settings instance is
		/// current.
		/// </summary>
		public static List<DependencyBucketCollection> Collections => Instance.collections;
	}

	/// <summary>
	/// Serializable dependency injector settings package asset.
	/// </summary>
	public class DependencyInjectorSettingsAsset : ServerSettingsPackageAsset<DependencyInjectorSettingsAsset, DependencyInjectorSettings> {}
}
