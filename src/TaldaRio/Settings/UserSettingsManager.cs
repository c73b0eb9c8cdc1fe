/*
 * Keeps the user-level settings section in step with a remote user-preferences service, one bucket
 * at a time. The definition registers its settings groups and reinitialises log categories after
 * each device load or save. During a sync it compares local and remote metadata nonces for each
 * bucket, then pulls remote values, pushes local ones or does nothing. A gate set to the bucket
 * count runs the completion callback with a shared success flag. The manager requests a full sync
 * on login, and a save plus reset to defaults on logout; it also saves on travel and pause events
 * while logged in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Events;
using TaldaRio.Jobs;
using static TaldaRio.Extensions.FuncExt;
using static TaldaRio.Extensions.MiscExt;

namespace TaldaRio.Settings
{
  public class UserSettingsDefinition : SettingsDefinition<UserSettingsMetaData>
  {
    const string USER_SETTINGS_SECTION = "user.config";

    public UserSettingsDefinition(){}

    public override string SectionName { get { return USER_SETTINGS_SECTION; } }

    public override void LoadDeviceSettings()
    {
      base.LoadDeviceSettings();
      // Runs after the base load, so category setup sees the freshly loaded values; the save
      // override repeats this after saving.
      PSLog.InitCategories();
    }

    public override void SaveDeviceSettings(bool updateDirty = true, string bucket = null)
    {
      base.SaveDeviceSettings(updateDirty, bucket);
      PSLog.InitCategories();
    }

    protected override void InitializeSettings()
    {
      base.InitializeSettings();
      RegisterSettingsGroup<TutorialUserSettings>();
      RegisterSettingsGroup<AudioUserSettings>();
      RegisterSettingsGroup<DebugUserSettings>();
      RegisterSettingsGroup<LocalBundleSettings>();
      RegisterSettingsGroup<UserInboxSettings>();
      RegisterSettingsGroup<UserMissionsSettings>();
      RegisterSettingsGroup<UserCollectionsSettings>();
    }

    /// <summary>
    /// A clean bucket reports success at once. A dirty one is saved to the device, serialised and
    /// uploaded, and the callback gets true or false from the upload result. The serialised hash is
    /// kept so the error path can log the exact payload sent.
    /// </summary>
    virtual protected void SaveRemoteSettings (string bucket, Action<bool> onFinished)
    {
      if (IsBucketDirty(bucket))
      {
        //Save device settings
        SaveDeviceSettings(true, bucket);

        var hash = Serialize(true, bucket);

        //Upload the new settings to the server
        UserConfigApiRequests.PostUserPrefs(
          bucket,
          () => {
            var m = PSLog.L(CommonLogCategories.UserSettings);
            m.Invoke(PSLog.Format("Remote user settings {0} updated.", bucket));
            onFinished.SafeInvoke(true);
          },
          error => {
            var w = PSLog.E(CommonLogCategories.UserSettings);
            var detail = PSLog.EA(CommonLogCategories.UserSettings);
            w.Invoke(PSLog.Format("Failed to upload user prefs {0} with error {1}", bucket, error));
            detail.Invoke(PSLog.Format(" Prefs: {0}", hash.ToJSONString()));
            onFinished.SafeInvoke(false);
          },
          hash);
      }
      else
      {
        onFinished.SafeInvoke(true);
      }
    }

    protected override void StartSync(SyncSettingsState syncState, Action<SyncSettingsState, bool> onFinished)
    {
      //Setup sync tracking
      var buckets = new HashSet<string>();
      // The HashSet collapses groups that share a bucket. For example, groups in buckets "a", "a"
      // and "b" give a gate count of 2.
      foreach (var kvp in settings)
      {
        buckets.Add(kvp.Value.Info.Bucket);
      }

      // Shared by every bucket callback: any failure clears it, and the gate's completion action
      // reads it.
      var success = true;
      // Each bucket path below knocks once. For a state other than CompleteSync or SaveOnly, no
      // path knocks.
      var gate = new MultiGate(buckets.Count, () =>
      {
        var m = PSLog.L(CommonLogCategories.UserSettings);
        m.Invoke(PSLog.Format("User settings synced."));
        onFinished(syncState, success);
      });

      foreach (var bucket in buckets)
      {
        // A per-iteration copy, so each callback captures its own bucket.
        var localBucket = bucket;

        if (syncState == SyncSettingsState.CompleteSync)
        {
          UserConfigApiRequests.GetUserPrefs(localBucket,
            userPrefs => {

              //Decode remote nounce
              var localMetaData = metaDatas[localBucket];
              // Remote metadata may arrive as a nested hash or as a JSON string under the metadata
              // name; a missing entry becomes "{}".
              var remoteMetaData = Hashable.CreateOrNull<UserSettingsMetaData>(userPrefs.GetHash(localMetaData.Name) ?? userPrefs.Get(localMetaData.Name, "{}").FromJSONString(), true);

              // Equal nonces mean both sides hold the same revision, so the bucket is done without
              // any transfer.
              if (localMetaData.Nounce == remoteMetaData.Nounce)
              {
                var m = PSLog.L(CommonLogCategories.UserSettings);
                m.Invoke(PSLog.Format("Remote settings in sync, no actions taken."));
                gate.Knock();
                return;
              }

              if (localMetaData.IsOlderThen(remoteMetaData))
              {
                var m = PSLog.L(CommonLogCategories.UserSettings);
                m.Invoke(PSLog.Format("Remote settings newer, updating to local settings."));

                //Copy remote metadata into local
                localMetaData.CopyFrom(remoteMetaData);

                // Only the groups in this bucket take the remote values. They are marked dirty so
                // the device save that follows writes them.
                foreach (var kvp in settings)
                {
                  if (kvp.Value.Info.Bucket.Equals(localBucket))
                  {
                    kvp.Value.Deserailize(userPrefs.GetHash(kvp.Value.Name) ?? userPrefs.Get(kvp.Value.Name, "{}").FromJSONString());
                    kvp.Value.IsDirty = true;
                  }
                }

                SaveDeviceSettings(true, localBucket);
                gate.Knock();
              }
              else
              {
                var m = PSLog.L(CommonLogCategories.UserSettings);
                m.Invoke(PSLog.Format("Local settings newer, updating to remote settings."));

                // Any case that is not equal and not older is treated as local-newer and uploaded.
                // The upload result is ANDed into the shared flag.
                SaveRemoteSettings(localBucket, success2 => { success &= success2; gate.Knock(); });
              }
            },

            error => {
              var m = PSLog.E(CommonLogCategories.UserSettings);
              m.Invoke(PSLog.Format("Failed to download user prefs: {0}", error));
              // The gate is still knocked after a failed download, so the completion callback runs
              // even when a bucket fails.
              success = false;
              gate.Knock();
            });
        }
        else if (syncState == SyncSettingsState.SaveOnly)
        {
          SaveRemoteSettings(localBucket, success2 => { success &= success2; gate.Knock(); });
        }
      }
    }
  }

  public class UserSettingsManager<TManager, TDefinition> : SettingsManager<TManager, TDefinition>, IUserSettingsManager
  where TManager : UserSettingsManager<TManager, TDefinition>
  where TDefinition : UserSettingsDefinition
  {
    /// <summary>
    /// Set when a save at travel start returns false; it is retried once when travel completes.
    /// </summary>
    bool pendingSave = false;

    public UserSettingsManager(){}

    protected override void Initialize()
    {
      base.Initialize();

      // These stay registered for the manager's lifetime. The life-cycle listeners exist only
      // between login and logout.
      GlobalEventManager.AddListener<AppLoginEvent>(OnLogin);
      GlobalEventManager.AddListener<AppLogoutEvent>(OnLogout);
    }

    virtual protected void OnLogin (AppLoginEvent e)
    {
      SyncSettings(SyncSettingsState.CompleteSync);

      GlobalEventManager.AddListener<AppLifeCycleTravelStartedEvent>(OnTravelStarted);
      GlobalEventManager.AddListener<AppLifeCycleTravelCompletedEvent>(OnTravelCompleted);
      GlobalEventManager.AddListener<AppLifeCyclePauseEvent>(OnAppPause);
    }

    virtual protected void OnLogout(AppLogoutEvent e)
    {
      SyncSettings(SyncSettingsState.SaveOnly);
      // The save-only sync is requested before the values are reset to defaults.
      SetToDefaults(true);

      GlobalEventManager.RemoveListener<AppLifeCycleTravelStartedEvent>(OnTravelStarted);
      GlobalEventManager.RemoveListener<AppLifeCycleTravelCompletedEvent>(OnTravelCompleted);
      GlobalEventManager.RemoveListener<AppLifeCyclePauseEvent>(OnAppPause);
    }

    protected void OnTravelStarted(AppLifeCycleTravelStartedEvent e)
    {
      // SyncSettings returning false means the save did not start, so it is deferred.
      if (!settingsDefinition.SyncSettings(SyncSettingsState.SaveOnly))
      {
        pendingSave = true;
      }
    }

    protected void OnTravelCompleted(AppLifeCycleTravelCompletedEvent e)
    {
      if (pendingSave)
      {
        pendingSave = false;
        settingsDefinition.SyncSettings(SyncSettingsState.SaveOnly);
      }
    }

    virtual protected void OnAppPause(AppLifeCyclePauseEvent e)
    {
      // Saves only when the event's PauseState is false.
      if (!e.PauseState)
      {
        settingsDefinition.SyncSettings(SyncSettingsState.SaveOnly);
      }
    }
  }

	/// <summary>
	/// Closes the generic manager over itself and the default definition.
	/// </summary>
	public class DefaultUserSettingsManager : UserSettingsManager<DefaultUserSettingsManager, UserSettingsDefinition> {}
}
