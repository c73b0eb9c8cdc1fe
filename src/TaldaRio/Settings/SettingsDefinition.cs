using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TaldaRio.Settings
{
	/// <summary>
	/// Settings definition. Entry point of the settings module, containing all groups of settings registered which should only be accessed through the ``SettingsDefinition`` class.
	/// Different definition types exist to handle different use cases. New custom definitions can be created by subclassing from this class
	/// and defining the ``StartSync`` abstract function. Definitions need to be initialized before use.
	/// </summary>
	/// <typeparam name="TMetaData">The metadata type created for each settings bucket.</typeparam>
	public abstract class SettingsDefinition<TMetaData> : ISettingsDefinition where TMetaData : MetaData<TMetaData>
	{
		/// <summary>
		/// Abstract method for setting syncing to override and perform specific sync of all children groups. Sync state should be modified
		/// BEFORE loading/saving of any groups occur to prevent events listening to the sync state from reading incorrect values. 
		/// </summary>
		protected abstract void StartSync(SyncSettingsState syncState, Action<SyncSettingsState, bool> onFinished);

		/// <summary>
		/// Gets or sets the dictionary of settings groups registered with this definition
		/// </summary>
		/// <value>The settings.</value>
		protected Dictionary<Type, ISettingsGroup> settings { get; set; }

		/// <summary>
		/// Gets or sets the state of the sync.
		/// </summary>
		/// <value>The state of the sync.</value>
		public SyncSettingsState SyncState { get; private set; }
		
		/// <summary>
		/// Metadata for each settings bucket responsible for special syncing/server behaviour. Avoid overriding in children definitions without
		/// destroying all previous members.
		/// </summary>
		protected Dictionary<string, TMetaData> metaDatas = new Dictionary<string, TMetaData>();
		
		/// <summary>
		/// Gets the name of the section. Used when chosed device storage as location for settings to find
		/// within SectionName/GroupName. Not used for server or Asset settings loading.
		/// </summary>
		/// <value>The name of the section.</value>
		public abstract string SectionName { get; }
		
		/// <summary>
		/// Initialize this instance and all members. Must be called before any use of the definition.
		/// </summary>
		public void Initialize()
		{
			// Subclasses that override InitializeSettings and register groups there must do so
			// before the loop below, or those groups' buckets get no metadata.
			InitializeSettings();
			foreach(var d in settings)
			{
				// Many groups may share one bucket; only the first group seen for a bucket creates
				// its metadata, so each bucket has exactly one metadata instance.
				var bucket = d.Value.Info.Bucket;
				if(!metaDatas.ContainsKey(bucket))
				{
					// Activator.CreateInstance requires TMetaData to have a public parameterless
					// constructor; otherwise this throws at runtime.
					var meta = Activator.CreateInstance<TMetaData>();
					meta.SetBucket(bucket);
					// The bucket is set before Initialize so the metadata can already use its
					// bucket while it initializes against this definition.
					meta.Initialize(this);
					metaDatas[bucket] = meta;
				}
			}
		}

        /// <summary>
		/// Registers a settings group with this definition.
		/// </summary>
		/// <typeparam name="TSettingsGroup">The group type to register</typeparam>
		/// <returns>This definition instance to allow registration chaining</returns>
		public ISettingsDefinition RegisterSettingsGroup<TSettingsGroup>() where TSettingsGroup : ISettingsGroup
		{
			// Registering the same group type twice throws from Dictionary.Add, because the key is
			// the runtime type of the created group.
			var settings = Activator.CreateInstance<TSettingsGroup>().Initialize(this);
			// The settings dictionary exists only after Initialize has called InitializeSettings;
			// registering before that throws a NullReferenceException.
			this.settings.Add(settings.GetType(), settings);
			return this;
		}

		/// <summary>
		/// May be overridden by custom definitions to handle initialization type actions. Base definition must be created
		/// and the settings dictionary created here or else this assignment should happen in the parent constructor.
		/// </summary>
		protected virtual void InitializeSettings()
		{
			settings = new Dictionary<Type, ISettingsGroup>();
		}
		
		
		/// <summary>
		/// Notifies the bucket of settings value have been saved. This needs to be called to keep the big up to date with
		/// any incremental changes made by setters since the las load.  Important that ``LoadFromPrefs`` is never called on the bucket
		/// when incremental device saves are occurring as groups may touch values belonging to bucket but not in their definition.
		///
		/// This will be called from within the ``ISettingsGroup`` setter body to ensure updating, but if the settings passed were the bucket
		/// it will be skipped to avoid recursion loops since the meta data handles its own updating internally. Deserialization also handles
		/// metadata buckets separately and ignores this call.
		/// </summary>
		/// <param name="settings"></param>
		public virtual void NotifySettingsSaved(ISettingsGroup settings)
		{
			//Ensure not recursive loops or a call to save on self for metadata
			if(settings != this.metaDatas[settings.Info.Bucket])
			{
				// Throws KeyNotFoundException if the group's bucket had no metadata created, for
				// example when the group was registered after Initialize ran.
				var bucket = this.metaDatas[settings.Info.Bucket];
				bucket.NotifySettingsChanged(settings);
			}
		}

		/// <summary>
		/// Gets the settings group instance of type ``T``. Generically inferred if type is assigned like so ``PersonalSettings.Instance = settingsDef.GetSettings()``
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns>The settings.</returns>
		public T GetSettings<T>() where T : ISettingsGroup
		{
			var type = typeof(T);
			// Returns null for a group type that was never registered; the lookup is by exact
			// type, so a base type does not match a registered subclass.
			return settings.ContainsKey(type) ? (T)settings[type] : default(T);
		}

		/// <summary>
		/// Loads device settings for all registered settings buckets and groups. Called in the settings manager ``Initialize()`` method.
		/// </summary>
		public virtual void LoadDeviceSettings()
		{
			// Metadata is loaded before the groups so each bucket's state is current before any
			// group in it reads from device storage.
			foreach(var kvp in metaDatas)
			{
				var meta = kvp.Value;
				meta.LoadFromPrefs();//This ensures settings always up to date even if some other settings module previously loaded settings into this bucket
			}
			foreach(var kvp in settings)
			{
				kvp.Value.LoadFromPrefs();
			}
		}

		/// <summary>
		/// Saves the device settings for all registered buckets and groups, all simply write their serialized JSON to the settings file through ``PlayerPrefs``.
		/// </summary>
		/// <param name="updateDirty">If set to ``true`` setting the value to <see cref="TaldaRio.Settings.ISettingsGroup"/> ``IsDirty`` flag to only true if changes
		/// were made to group since last load/save (default: ``true``). This is used for syncing as it ensures the proper groups are considered when a bucket syncs.
		/// Such as two different definitions may build two versions of the same bucket, but have different methods of syncing. If a sync id containing both definition accessed the bucket
		/// it would corrupt the web copy as values from one groups could updated while the other group persistent properties all blank.</param>
		public virtual void SaveDeviceSettings(bool updateDirty = true, string bucket = null)
		{
			bool changes = false;

			foreach(var kvp in settings)
			{
				// A null or invalid bucket saves every group; otherwise only the groups in that
				// bucket are saved.
				if(StringUtils.IsNotValid(bucket) || kvp.Value.Info.Bucket.Equals(bucket))
				{
					if(kvp.Value.IsDirty)
					{
						var meta = metaDatas[kvp.Value.Info.Bucket];
						// Groups flag their bucket's metadata dirty, so the second pass saves only
						// the metadata of buckets that actually changed.
						meta.IsDirty = true;
						kvp.Value.SaveToPrefs();
						changes = true;
					}
					// When updateDirty is false the dirty flag survives this save, so a later sync
					// still sees which groups changed.
					kvp.Value.IsDirty = updateDirty ? false : kvp.Value.IsDirty;
				}
			}
			
			// If no group was dirty, the metadata is skipped entirely, even metadata that was
			// already dirty.
			if(changes)
			{
				foreach(var kvp in metaDatas)
				{
					var meta = kvp.Value;
					if(meta.IsDirty)
					{
						kvp.Value.NotifySettingsSaved();
						kvp.Value.SaveToPrefs();//Save meta data after group, this way it will compare meta data to itself on save as to not save twice unnecessarily
					}
					kvp.Value.IsDirty = updateDirty ? false : kvp.Value.IsDirty;
				}
			}
		}

		/// <summary>
		/// Syncs the settings components from local or remote to their value and visa versa. If a sync is already in progress
		/// and a complete sync is not requested, this logs the fact and reports failure.
		/// </summary>
		/// <param name="syncState">Sync state determining whether to read in remote values into local settings, write local settings to remote, or a complete two way sync</param>
		/// <param name="onFinished">Completion handler.</param>
		public virtual bool SyncSettings(SyncSettingsState syncState, Action<bool> onFinished = null)
		{
			// A CompleteSync request always starts, even if another sync is running; any other
			// state is refused while a sync is active.
			if(SyncState != SyncSettingsState.NotSyncing && syncState != SyncSettingsState.CompleteSync)
			{
				PSLog.D(CommonLogCategories.Settings)(PSLog.Format("Sync for Settings [{0}] already in progress.", this));
				onFinished?.Invoke(false);
				return false;
			}

			// The state is set before StartSync so listeners and the callback can see it during
			// the sync.
			SyncState = syncState;
			StartSync(SyncState, (state, success) => {
				// Only the sync that is still current clears the state. For example, if a SaveOnly
				// sync is overtaken by a CompleteSync, the SaveOnly callback leaves CompleteSync
				// in place.
				if(SyncState == state)
				{
					SyncState = SyncSettingsState.NotSyncing;
				}
				onFinished?.Invoke(success);
			});
			return true;
		}

		/// <summary>
		/// Serialize the groups of one bucket to ``Hashtable``, serializing the bucket meta settings group followed by all registered
		/// groups which belong to the bucket, each keyed by its name.
		/// </summary>
		/// <param name="remote">If set to ``true`` skip everything not flagged for server use.</param>
		/// <param name="bucket">The bucket whose groups are serialized.</param>
		public virtual Hashtable Serialize(bool remote = true, string bucket = null)
		{
			var hash = new Hashtable();
			foreach(var kvp in settings)
			{
				// A null bucket matches no group, so the resulting hash is empty; the Equals call
				// throws if a group's bucket is null.
				if(kvp.Value.Info.Bucket.Equals(bucket))
				{
					var meta = this.metaDatas[bucket];
					if(!remote || meta.Info.IsRemote)
					{
						// The metadata is added once, on the first matching group; later groups in
						// the same bucket skip it.
						if(!hash.ContainsKey(meta.Name))
						{
							hash.Add(meta.Name, meta.Serialize(false));//Serialize metadata first so later group objects can reflect the bucket in their custom signature code.
						}
					}
					if(!remote || kvp.Value.Info.IsRemote)
					{
						// Two groups with the same Name in one bucket make Hashtable.Add throw.
						hash.Add(kvp.Value.Name, kvp.Value.Serialize(true));
					}
				}
			}
			return hash;
		}


		/// <summary>
		/// Determines whether or not a bucket's ``isDirty`` status, which is a combination of all components marked as dirty.
		/// </summary>
		/// <param name="bucket">The bucket to search for.</param>
		public bool IsBucketDirty(string bucket = null)
		{
			foreach(var kvp in settings)
			{
				if(kvp.Value.IsDirty)
				{
					// A null bucket never matches, so the result is false.
					if(kvp.Value.Info.Bucket.Equals(bucket))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Sets all settings to their default values. When wiping, the bucket metadata is reset as well.
		/// </summary>
		/// <param name="wipe">When set to ``true``, wipes settings completely back to their starting state and erasing any presisted data. If
		/// not set, just resets defaults and leaves any persisted data if there is any (default ``false``).</param>
		public virtual void SetToDefault(bool wipe = false)
		{
			if (wipe)
			{
				// Metadata is reset only on a wipe; a plain reset to defaults leaves bucket
				// metadata as it was.
				foreach(var kvp in metaDatas)
				{
					var meta = kvp.Value;
					meta.SetToDefault();
				}
			}
			foreach(var kvp in settings)
			{
				kvp.Value.SetToDefault();
			}
		}
	}
}
