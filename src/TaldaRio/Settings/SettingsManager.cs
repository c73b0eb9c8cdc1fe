using System;
using System.Linq;
using TaldaRio.Events;
using TaldaRio.Jobs;

namespace TaldaRio.Settings
{
	/// <summary>
    /// A helper class to simplify the boilerplate for using an ISettingsDefinition with a
	/// singleton settings manager.
    /// </summary>
    /// <typeparam name="TManager">The singleton manager type this is used with</typeparam>
    /// <typeparam name="TDefinition">The settings definition type this is used with</typeparam>
	public abstract class SettingsManager<TManager, TDefinition> : SingletonDefault<TManager>, ISettingsManager 
		where TManager : SettingsManager<TManager, TDefinition> 
		where TDefinition : ISettingsDefinition
	{
		protected ISettingsDefinition settingsDefinition;

		/// <summary>
		/// Protected constructor since this is a singleton
		/// </summary>
		protected SettingsManager() { }

		protected override void Initialize()
		{
			base.Initialize();
			// The definition is created and initialized before loading device settings, since
			// loading needs the bucket metadata.
			settingsDefinition = InitializeDefinition(Activator.CreateInstance<TDefinition>());
			settingsDefinition.LoadDeviceSettings();
			// Travel is blocked while a complete sync is running.
			Traveler.OnPreTravelBlocked += data => settingsDefinition.SyncState == SyncSettingsState.CompleteSync;
			GlobalEventManager.QueueEvent(new SettingsManagerInitializedEvent(this));
		}

		/// <summary>
		/// Execture the override the definition initialization process. Used to setup bucket metadata
		/// and other pre-load configuration options.
		/// </summary>
		/// <param name="Definition">The definition to initialize.</param>
		protected virtual ISettingsDefinition InitializeDefinition(ISettingsDefinition Definition)
		{
			Definition.Initialize();
			return Definition;
		}

		/// <summary>
		/// Gets a strongly typed settings group instance from the underying settings
		/// definition. Used as an alternative to accessing the static instance of a settings
		/// group directly.
		/// </summary>
		/// <returns>The settings.</returns>
		/// <typeparam name="TSettings">The 1st type parameter.</typeparam>
		public TSettings GetSettings<TSettings>() where TSettings : ISettingsGroup
		{
			return settingsDefinition.GetSettings<TSettings>();
		}

		/// <summary>
		/// Sets all settings components to their default values and persists to memory.
		/// Can optionally perform a complete wipe from the underlying defitnion, wipping persisted
		/// data as well.
		/// </summary>
		/// <param name="wipe">When set to ``true`` wipe. Default ``false``.</param>
		public void SetToDefaults(bool wipe = false)
		{
			settingsDefinition.SetToDefault(wipe);
		}

		/// <summary>
		/// A convenience method to accessing syncing methods within the underlying,
		/// Used instead of accessing the definition directly. Some definitions may not
		/// support all types of syncing states.
		/// </summary>
		/// <param name="syncState">Sync state.</param>
		/// <param name="onFinished">On finished.</param>
		public void SyncSettings(SyncSettingsState syncState, Action<bool> onFinished = null)
		{
			settingsDefinition.SyncSettings(syncState, success => {
				// SyncCompleteEvent is also queued when the sync is refused because another sync
				// is already running, with success false.
				GlobalEventManager.QueueEvent(new SyncCompleteEvent(this, syncState, success));
				onFinished?.Invoke(success);
			});
		}

		/// <summary>
		/// A convenience method for loading only local (non-remote) settings
		/// </summary>
		public void LoadLocalSettings()
		{
			settingsDefinition.LoadDeviceSettings();
		}
	}
}
