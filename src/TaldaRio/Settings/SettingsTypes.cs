using System;
using System.Collections;
using TaldaRio.Events;

namespace TaldaRio.Settings
{
    /// <summary>
    /// Takes no arguments, so the server initialization can't report success or failure through
    /// this callback.
    /// </summary>
    public delegate void InitializationHandler();

    /// <summary>
    /// NotSyncing is the first member, so it is value 0 and also the state of any field left
    /// unassigned.
    /// </summary>
    public enum SyncSettingsState
    {
        NotSyncing,
        CompleteSync,
        SaveOnly
    }

    /// <summary>
    /// IsDirty has a public setter so code outside the group can change the flag.
    /// SaveDeviceSettings has an updateDirty switch that works on the same flag.
    /// </summary>
    public interface ISettingsGroup
    {
        //Name of the section to persist to a bucket.
        string Name { get; }

        //Tracks whether settings have changed at the group
        //level and need persisted.
        bool IsDirty { get; set; }

        //The metadata for this group.
        SettingAttribute Info { get; }

        //The parent definition that is holding this group.
        ISettingsDefinition Definition { get; }

        //Initializes this setting with its required defaults.
        //Set other fields according to need and implement in overriden
        //classes.
        ISettingsGroup Initialize(ISettingsDefinition definition);

        //Loads configuration from persistance.
        void LoadFromPrefs();

        //Saves configuration to persistance.
        void SaveToPrefs();

        //Deconstructs this group into a hashtable.
        Hashtable Serialize(bool withDefaults = true);

        //Reconstructs this group from a hashtable.
        void Deserailize(Hashtable hash);

        //Sets all values to default.
        void SetToDefault();
    }

    /// <summary>
    /// With no arguments, Serialize runs as remote = true and bucket = null, and SaveDeviceSettings
    /// runs as updateDirty = true and bucket = null.
    /// </summary>
    public interface ISettingsDefinition
    {
        //Whether these settings should be synced.
        SyncSettingsState SyncState { get; }

        //Name of this definition to persist
        string SectionName { get; }

        //Initializes the master definition.
        void Initialize();

        //Will get called by the owning group that is being saved.
        void NotifySettingsSaved(ISettingsGroup settings);

        //Get the typed settings
        TSettings GetSettings<TSettings>() where TSettings : ISettingsGroup;

        //Loads the device bucket into the supplied settings.
        void LoadDeviceSettings();

        //Save the supplied settings to the device bucket.
        void SaveDeviceSettings(bool updateDirty = true, string bucket = null);

        //Syncs settings with server.
        bool SyncSettings(SyncSettingsState syncState, Action<bool> onFinished = null);

        //Serializes this master definition
        Hashtable Serialize(bool remote = true, string bucket = null);

        /// <summary>
        /// wipe defaults to false here, but ISettingsManager.SetToDefaults has no default and needs
        /// the value every time.
        /// </summary>
        void SetToDefault(bool wipe = false);

        /// <summary>
        /// Returns an ISettingsDefinition, so several group registrations can be chained in one
        /// expression.
        /// </summary>
        ISettingsDefinition RegisterSettingsGroup<TSettings>()
            where TSettings : ISettingsGroup;
    }

    public enum AutoLoginConfiguration
    {
        All,
        FacebookOnly,
        FacebookOrGuest
    }

    public static class CollectionConstants
    {
        /// <summary>
        /// A const is compiled into every assembly that reads it, so callers must be rebuilt if the
        /// value changes.
        /// </summary>
        public const string SETTINGS_BUCKET = "collections";
    }

    public static class DebugConstants
    {
        public const string SETTINGS_BUCKET = "debug";
    }

    public static class MissionConstants
    {
        public const string SETTINGS_BUCKET = "missions";
    }

    /// <summary>
    /// Push is the only member and is value 0, so an unassigned field of this type already reads as
    /// Push.
    /// </summary>
    public enum InboxMessageType
    {
        Push
    }

    /// <summary>
    /// Basic notification interface for messages contained in settings.
    /// </summary>
    public interface IInboxMessageHandle
    {
        InboxMessageType Type { get; }

        bool HasGift { get; }

        bool IsExpired { get; }

        /// <summary>
        /// Called when the message has been processed correctly.
        /// </summary>
        void Processed();

        /// <summary>
        /// Called when the message has not been processed.
        /// </summary>
        void Ignored();

        /// <summary>
        /// Called from the inbox when the message is not visible anymore and it was not processed
        /// or it was ignored.
        /// </summary>
        void Expired();

        /// <summary>
        /// Calls to the processing of the call to action of the message.
        /// </summary>
        /// <param name="onFinished">Called when processing is done, true if processed correctly.</param>
        /// <returns>False if processing could not start, True otherwise.</returns>
        bool CallToAction(Action<bool> onFinished = null);
    }

    /// <summary>
    /// Unlike ISettingsDefinition.SyncSettings, this returns nothing, so the result can only come
    /// through the optional onFinished.
    /// </summary>
    public interface ISettingsManager
    {
        //Retrieves the typed settings.
        TSettings GetSettings<TSettings>() where TSettings : ISettingsGroup;

        //Sets all settings to the supplied defaults.
        void SetToDefaults(bool wipe = false);

        //Sync settings across with the remote server
        void SyncSettings(SyncSettingsState syncState, Action<bool> onFinished = null);

        //Configures all local settings.
        void LoadLocalSettings();
    }

    /// <summary>
    /// The InitializationHandler takes no arguments, so it signals only that initialization ended
    /// and says nothing about the result.
    /// </summary>
    public interface IServerSettingsManager : ISettingsManager
    {
        //Initializes settings from the server.
        void InitializeSettingsFromServer(InitializationHandler OnInitialized = null);

        //Retrieves the game server settings, quick convenience method.
        IGameServerSettings GetGameSettings();
    }
}
