/*
 * Drives every scene change as a persistent singleton. Callers build a TravelConfig from a
 * factory, adjust it with chained setters and hand it to TravelToScene, which queues it; the head
 * of pendingTravels is the travel currently running, and a newer request replaces any waiting one
 * and raises the shared interrupt flag. Each travel runs TravelToWorker in three stages: an intro
 * with fade, loading popup and pre-travel blockers; a main stage that passes through a transition
 * scene, releases the previous bundles and sound banks and loads the new ones and the scene; and a
 * final stage that lets the scene finish setup and plays the outro. Every async step feeds one
 * progress bar through InitProgress, SetProgress and NextDownload.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Events;
using UnityEngine;
using Sfs2X.Entities;
using TaldaRio.Profiling;

namespace TaldaRio {
  public class Traveler : PersistentSingleton<Traveler, ShowInHierarchy> {
    /// <summary>
    /// A handler returns true to hold the travel at the pre-load step; TravelToWorker asks every
    /// handler once per frame until none does.
    /// </summary>
    public delegate bool PreTravelBlockedDelegate(TravelConfig travelData);
    public delegate void OnTravelFinishedDelegate();
    public static event PreTravelBlockedDelegate OnPreTravelBlocked;
    /// <summary>
    /// Raised once at the end of each worker and then cleared, so subscribers behave as one-shot
    /// listeners; LoadBundles uses it to leave the room or go to login after a declined retry.
    /// </summary>
    public static event OnTravelFinishedDelegate OnTravelFinished;

    /// <summary>
    /// Set to the target scene as soon as a travel starts, not when it finishes.
    /// </summary>
    public static string LastScene { get; private set; }
    public static bool IsTraveling { get; private set; }
    public static bool IsPreparingScene { get; private set; }
    public enum TravelState {
      Intro,
      Outro,
    }
    /// <summary>
    /// The worker resets this to Intro at its start and sets Outro after the intro, so each travel
    /// takes the intro branch and the final stage sees Outro.
    /// </summary>
    TravelState travelState;
    public class TravelStyle {
      public readonly int FadeTime;
      public readonly Color FadeColor;
      public readonly bool ShowLoading;
      public string LoadingMsg;

      public TravelStyle(int fadeTime, Color fadeColor, bool showLoading, string loadingMsg = null) {
        FadeTime = fadeTime;
        FadeColor = fadeColor;
        ShowLoading = showLoading;
        // A null or empty message falls back to the localized default loading text.
        LoadingMsg = !string.IsNullOrEmpty(loadingMsg) ? loadingMsg : Locales.Instance.Get(DEFAULT_LOADING_MSG);
      }
    }
    /// <summary>
    /// Both constructors are private, so configs come only from the static factories and are then
    /// tuned with setters that each return the same instance for chaining.
    /// </summary>
    public class TravelConfig {
      public readonly string SceneName;
      public readonly bool WaitForGlobalServices;
      public readonly TravelStyle Style;
      public readonly Action OnFinished;
      public readonly bool Interrupt;
      /// <summary>
      /// InitProgress clamps this to 0..1; the bar starts there and all travel steps share the
      /// remaining span.
      /// </summary>
      public float InitialProgress;
      // Loading Bundnle is only used if there is no current loading scene
      // If provided, bundles may be loaded during initial (fade) and final (outro) transition tasks
      public AssetBundleManager.MasterBundleConfig LoadingBundle { get; private set; }
      /// <summary>
      /// Starts empty; GetAllBundles merges the BundleList of every entry, and that merged list is
      /// both counted for progress and loaded.
      /// </summary>
      public List<AssetBundleManager.MasterBundleConfig> MasterBundles { get; private set; }

      TravelConfig(string sceneName, Action onFinished, bool waitForGlobalServices,
          TravelStyle style, bool interrupt = false) {
        SceneName = sceneName;
        WaitForGlobalServices = waitForGlobalServices;
        Style = style;
        OnFinished = onFinished;
        Interrupt = interrupt;
        MasterBundles = new List<AssetBundleManager.MasterBundleConfig>();
      }
      TravelConfig(string sceneName, Action onFinished, bool waitForGlobalServices,
          bool interrupt = false) {
        SceneName = sceneName;
        WaitForGlobalServices = waitForGlobalServices;
        Style = new TravelStyle(1, Color.black, true);
        OnFinished = onFinished;
        Interrupt = interrupt;
        MasterBundles = new List<AssetBundleManager.MasterBundleConfig>();
      }

      /// <summary>
      /// Replaces the message resolved when the style was built; a null or empty key keeps it.
      /// </summary>
      public TravelConfig SetMessage(string localeKey, params object[] args) {
        if (!string.IsNullOrEmpty(localeKey)) {
          Style.LoadingMsg = Locales.Instance.Get(localeKey, args);
        }
        return this;
      }
      public TravelConfig AddMasterBundle(AssetBundleManager.MasterBundleConfig masterBundle) {
        if (masterBundle != null) {
          MasterBundles.Add(masterBundle);
        }
        return this;
      }
      /// <summary>
      /// A null argument keeps any bundle set earlier instead of clearing it.
      /// </summary>
      public TravelConfig SetLoadingBundle(AssetBundleManager.MasterBundleConfig masterBundle) {
        if (masterBundle != null) {
          LoadingBundle = masterBundle;
        }
        return this;
      }
      public TravelConfig SetInitialProgress(float progress) {
        InitialProgress = progress;
        return this;
      }

      static Color DefaultColor(Color? color) {
        return color != null ? color.Value : Color.black;
      }

      // Travel to a scene, fading in/out
      public static TravelConfig Default(string sceneName, Action onFinsihed=null, bool waitForGlobalServices=true,
          Color? fadeColor=null) {
        // Unlike the other factories, this one waits for global services by default.
        return new TravelConfig(sceneName, onFinsihed, waitForGlobalServices,
            new TravelStyle(1, DefaultColor(fadeColor), true));
      }
      // Travel to a scene without fading, the scene is responsible for graphical transition
      public static TravelConfig Transparent(string sceneName, Action onFinsihed=null, bool waitForGlobalServices=false) {
        // FadeTime 0 and no loading popup, so PerformIntroTask skips both intro tasks and finishes
        // at once.
        return new TravelConfig(sceneName, onFinsihed, waitForGlobalServices,
            new TravelStyle(0, Color.black, false));
      }
      [Obsolete("All travels will now force a clean of the travel queue, this is legacy and will have the same effect as any other travel.")]
      public static TravelConfig Force(string sceneName, Action onFinsihed=null, bool waitForGlobalServices=false,
          Color? fadeColor=null) {
        // Same style as Default, but with Interrupt set and no wait for global services by
        // default; TravelToScene already trims waiting travels for every request.
        return new TravelConfig(sceneName, onFinsihed, waitForGlobalServices,
            new TravelStyle(1, DefaultColor(fadeColor), true), true);
      }
      // Travel to a scene fading only, the scene is responsible for managing loading indicators
      public static TravelConfig Fade(string sceneName, Action onFinsihed=null, bool waitForGlobalServices=false,
          Color? fadeColor=null) {
        return new TravelConfig(sceneName, onFinsihed, waitForGlobalServices,
            new TravelStyle(1, DefaultColor(fadeColor), false));
      }
    }
    /// <summary>
    /// Tag handed to the popup system whenever the loading popup is shown.
    /// </summary>
    public const string LOADING_POPUP_TAG = "Game.Travel.LoadingPopup";
    public const string DEFAULT_LOADING_MSG = "PopupLoading.loading";

    /// <summary>
    /// Taken from the first travel that supplies one, since InitProgress only assigns it while
    /// null, and unloaded when the queue empties.
    /// </summary>
    public AssetBundleManager.MasterBundleConfig LoadingBundle { get; private set; }
    public TravelConfig CurrentTravel { get; private set; }
    /// <summary>
    /// Bundles the current scene loaded; the next travel's main stage unloads each of them and
    /// clears the list before loading its own.
    /// </summary>
    public List<AssetBundleManager.BundleConfig> LoadedBundles = new List<AssetBundleManager.BundleConfig>();
    /// <summary>
    /// Banks registered for the current scene; the next travel unregisters them together before
    /// registering new ones.
    /// </summary>
    public List<ShouterBank> LoadedBanks = new List<ShouterBank>();

    /// <summary>
    /// The head is the running travel and is dequeued only when its worker finishes, so a count of
    /// one right after enqueuing means nothing was running. TravelToScene keeps it to at most the
    /// running travel plus the newest request.
    /// </summary>
    private readonly Queue<TravelConfig> pendingTravels = new Queue<TravelConfig>(2);
    /// <summary>
    /// Clears IsTraveling when nothing is queued, for instance after PerformIntro set it outside a
    /// queued travel.
    /// </summary>
    public void EnsureTravelState() {
      if (IsTraveling && pendingTravels.Count == 0) {
        IsTraveling = false;
      }
    }
    /// <summary>
    /// Re-fits the dim every frame so it keeps covering the screen if the camera extents change.
    /// </summary>
    protected override void OnLateUpdate() {
      base.OnLateUpdate();
      if (loadingDim != null) {
        PositionDim();
      }
    }

    /// <summary>
    /// Shared by all travels: the running worker checks it to skip bundle and scene loading and to
    /// stop waiting on scene setup. It is cleared when a queue run starts and after each worker
    /// completes.
    /// </summary>
    static bool interrupt = false;

    /// <summary>
    /// Does nothing unless both singletons exist, and GameClient may replace the config before
    /// queuing. Example: with A running and B waiting, a request for C raises interrupt, keeps A,
    /// drops B and queues C, so A winds down early and C runs next.
    /// </summary>
    public static void TravelToScene(TravelConfig travelData) {
      if (Instance != null && GameClient.Instance != null) {
        travelData = GameClient.Instance.OnTravelToScene(travelData);
        if (Instance.pendingTravels.Count > 0) {
          interrupt = true;
          TravelConfig curr = Instance.pendingTravels.Peek();
          Instance.pendingTravels.Clear();
          Instance.pendingTravels.Enqueue(curr);
        }
        LogStatic("TravelToScene", travelData.SceneName);
        Instance.TravelTo(travelData);
      }
    }

    /// <summary>
    /// Raising the shared flag makes the running worker skip its remaining load steps; clearUI also
    /// destroys the dim and the loading popup at once.
    /// </summary>
    public static void Interrrupt(bool clearUI = false) {
      if (Instance != null) {
        interrupt = true;
        IsTraveling = false;
        IsPreparingScene = false;

        if (clearUI) {
          Instance.ClearUI();
        }
      }
    }

    public static void CancelDownload() {
      if (Instance != null) {
        AssetBundleManager.Instance.CancelDownload();
      }
    }

    private void TravelTo(TravelConfig travelData) {
      pendingTravels.Enqueue(travelData);
      if (pendingTravels.Count == 1) {  // We will only be 1 if we are not already traveling
        // A fresh queue run starts uninterrupted even if an earlier Interrrupt call left the flag
        // raised.
        interrupt = false;
        ProcessTravelQueue();
      }
    }
    /// <summary>
    /// Runs the head travel, and its completion callback dequeues it and calls this again, so
    /// travels run strictly one after another.
    /// </summary>
    private void ProcessTravelQueue() {
      Log("Processing Queue", pendingTravels.Count > 0 ? pendingTravels.Peek().SceneName : "End");
      if (pendingTravels.Count == 0) {
        // Clearing introStyle lets the next intro show its popup and dim again; while travels are
        // chained it stays set, so PerformIntroTask skips them and the screen stays covered.
        introStyle = null;
        IsPreparingScene = false;
        IsTraveling = false;
        if (LoadingBundle != null) {
          LoadingBundle.Unload(true);
          LoadingBundle = null;
        }
        AssetBundleManager.DumpLoadedAssetBundles();
        GlobalEventManager.DumpEventInfo();
        if (GameClient.Instance.Shouter != null) {
          GameClient.Instance.Shouter.DumpBanks();
        }

        GameClient.Instance.ProcessPendingReconnect();
      } else {
        IsTraveling = true;
        // Peek rather than Dequeue keeps the running travel at the head, which the count checks in
        // TravelTo and the final stage rely on.
        StartCoroutine(TravelToWorker(pendingTravels.Peek(), () => {
          interrupt = false;
          pendingTravels.Dequeue();
          ProcessTravelQueue();
        }));
      }
    }

    /// <summary>
    /// Reports the unload's progress to the bar, forces a garbage collection once it is done, then
    /// counts one progress step.
    /// </summary>
    System.Collections.IEnumerator UnloadUnusedAssets() {
      AsyncOperation unloadTask = Resources.UnloadUnusedAssets();
      while (!unloadTask.isDone) {
        SetProgress(unloadTask.progress);
        yield return null;
      }
      GC.Collect();
      NextDownload();
    }

    /// <summary>
    /// Holds the caller while the client is reconnecting or paused.
    /// </summary>
    System.Collections.IEnumerator TravelBlocked() {
      while (GameClient.Instance.IsReconnecting || GameClient.Instance.IsPausedInProgress) {
        yield return null;
      }
    }

    /// <summary>
    /// Returns at once when interrupted or given nothing to load. Otherwise it repeats the download
    /// until it succeeds, is canceled, or the user declines a retry.
    /// </summary>
    System.Collections.IEnumerator LoadBundles(List<AssetBundleManager.BundleConfig> bundleList) {
      if (interrupt) {
        Warn("[INTERRUPTED] Loading bundles");
        yield break;
      }
      if (bundleList == null || bundleList.Count == 0) {
        Log("No Bundles to load");
        yield break;
      }

      // Saved so a retry can rewind the steps counted by the failed attempt; SetProgress only ever
      // raises the bar, so the rewind never makes it drop.
      int initialStep = currentStep;
      bool downloadSuccess = false;
      bool downloadDone = false;
      while (!downloadDone) {
        Log("Loading bundles");
        yield return StartCoroutine(TravelBlocked());
        bool waitingForUserInput = false;
        yield return StartCoroutine(AssetBundleManager.Instance.DownloadAssetBundles(bundleList, false,
            (bool success, bool canceled) => {
              // A canceled download counts as success here, so neither the error dialog nor the
              // fallback follows.
              if (success || canceled) {
                waitingForUserInput = false;
                downloadDone = true;
                downloadSuccess = true;
              } else {
                downloadDone = false;
                waitingForUserInput = true;
                // Retry rewinds currentStep and lets the loop download again; cancel ends the loop
                // with downloadSuccess still false.
                ShowDownloadError(() => {
                  currentStep = initialStep;
                  waitingForUserInput = false;
                }, () => {
                  downloadDone = true;
                  waitingForUserInput = false;
                });
              }
            }, SetProgress, NextDownload));
        // Keeps the loop from restarting the download while the error dialog is open.
        while (waitingForUserInput) {
          yield return null;
        }
      }

      // A declined retry stops this travel's remaining loads and adds a one-shot OnTravelFinished
      // handler that, once the worker ends, exits a game room or otherwise forces travel to the
      // login screen.
      if (!downloadSuccess) {
        Interrrupt(false);
        OnTravelFinished += () => {
          GameClient client = GameClient.Instance;
          Room lastRoom = client.GetLastJoinedRoom();
          if (lastRoom != null && lastRoom.IsGame) {
            client.RequestExitRoom(true);
          } else {
            ConnectionUI.ForceTravelToLogin(null);
          }
        };
      }
    }

    /// <summary>
    /// Loads the loading screen's own bundles, then has the existing popup load its prefab loaders
    /// and pauses one second; an interrupt skips all of it.
    /// </summary>
    System.Collections.IEnumerator LoadLoadingBundles(List<AssetBundleManager.BundleConfig> bundleList) {
      if (interrupt || bundleList == null || bundleList.Count == 0) {
        yield break;
      }
      yield return StartCoroutine(LoadBundles(bundleList));
      if (!interrupt) {
        if (loadingPopup) {
          loadingPopup.LoadPrefabLoaders();
        }
        yield return new WaitForSeconds(1.0F);
      }
    }

    public void OnRoomJoined(Room room) {
      if (room.IsGame) {
        GoToGame();
      } else {
        GoToLobby();
      }
    }

    public void GoToGame() {
      // The Force factory keeps fade and popup but does not wait for global services.
      TravelToScene(TravelConfig.Force(GameClient.Instance.LastGameMode.GetGameSceneName()));
    }

    public void GoToLobby() {
      TravelToScene(TravelConfig.Force(ProjectSettings.GetInstance().SceneSettings.LobbySceneName));
    }

    static void LogStatic(string msg, string sceneName = null) {
      Instance.Log(msg, sceneName);
    }
    /// <summary>
    /// Without a valid sceneName the message is tagged with CurrentTravel's scene, so such calls
    /// need a travel to have started.
    /// </summary>
    void Log(string msg, string sceneName=null) {
      PSLog.L(CommonLogCategories.Traveler).Invoke(PSLog.Format("[{0}] {1}",
          sceneName.IsValid() ? sceneName : CurrentTravel.SceneName, msg));
    }
    static void WarnStatic(string msg, string sceneName = null) {
      Instance.Warn(msg, sceneName);
    }
    void Warn(string msg, string sceneName=null) {
      PSLog.W(CommonLogCategories.Traveler).Invoke(PSLog.Format("[{0}] {1}",
          sceneName.IsValid() ? sceneName : CurrentTravel.SceneName, msg));
    }
    static void FatalStatic(string msg, Exception e, string sceneName = null) {
      Instance.Fatal(msg, e, sceneName);
    }
    void Fatal(string msg, Exception e, string sceneName = null) {
      PSLog.F(CommonLogCategories.Traveler, true, e).Invoke(PSLog.Format("[{0}] {1}",
          sceneName.IsValid() ? sceneName : CurrentTravel.SceneName, msg));
    }

    /// <summary>
    /// Runs one travel in three timed stages and ends by firing OnTravelFinished and calling
    /// onTravelFinished, which advances the queue.
    /// </summary>
    System.Collections.IEnumerator TravelToWorker(TravelConfig travelData, Action onTravelFinished) {
      using (ScopeStat<TravelStat>.Create(travelData.SceneName)) {
        GameController gameController = GameController.Instance;
        // Captured before anything loads, so every GameController notification receives the scene
        // being left.
        string prevScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        AssetBundleManager bundleManager = AssetBundleManager.Instance;
        using (ScopeStat<TravelStatInitial>.Create(travelData.SceneName)) {
          CurrentTravel = travelData;

          Log("Travel to scene started");

          LastScene = CurrentTravel.SceneName;
          yield return StartCoroutine(TravelBlocked());

          if (travelState == TravelState.Outro) {
            travelState = TravelState.Intro;
          }

          InitProgress(travelData);

          // Loading bundles load before the intro only if a popup already exists and no splash is
          // showing; otherwise they wait until the intro has created the popup. The flag keeps
          // them to at most one load.
          bool pendingLoadingBundle = true;
          if (loadingPopup && !TaldaRio.UI.SplashScreen.IsSplashVisible()) {
            if (bundleManager != null && travelData.LoadingBundle != null) {
              yield return StartCoroutine(LoadLoadingBundles(travelData.LoadingBundle.BundleList));
            }
            pendingLoadingBundle = false;
          }
          if (travelState == TravelState.Intro) {
            if (gameController != null) {
              gameController.NotifyTravelStart(prevScene, travelData.SceneName);
            }
            Log("Level intro");
            yield return StartCoroutine(PerformIntroTask(travelData.Style));
            while (travelData.WaitForGlobalServices &&
                !GameController.GetInstance().globalSerivicesStarted) {
              yield return null;
            }
            travelState = TravelState.Outro;
          }
          if (pendingLoadingBundle && !TaldaRio.UI.SplashScreen.IsSplashVisible()) {
            if (bundleManager != null && travelData.LoadingBundle != null) {
              yield return StartCoroutine(LoadLoadingBundles(travelData.LoadingBundle.BundleList));
            }
            pendingLoadingBundle = false;
          }
          Log("Pre travel block");
          bool isTravelBlocked = false;
          // Handlers are invoked one by one because invoking the multicast delegate would return
          // only the last handler's result. Any true result waits a frame and then asks all
          // handlers again.
          do {
            isTravelBlocked = false;
            if (OnPreTravelBlocked != null) {
              foreach (PreTravelBlockedDelegate del in OnPreTravelBlocked.GetInvocationList()) {
                if (del(travelData)) {
                  isTravelBlocked = true;
                  break;
                }
              }
            }
            if (isTravelBlocked) {
              yield return null;
            }
          } while (isTravelBlocked);
          if (gameController != null) {
            // Nulled so the wait after the scene load can detect when CurrentScene is set again.
            gameController.CurrentScene = null;
            gameController.NotifyTravelPreLoadScene(prevScene, travelData.SceneName);
          }
        }

        using (ScopeStat<TravelStatMain>.Create(travelData.SceneName)) {
          Log("Loading transition scene");
          // Loading the transition scene in Single mode replaces the previous scene before its
          // bundles and assets are released.
          AsyncOperation transitionLevelTask = Redirector.LoadSceneAsync(
              ProjectSettings.GetInstance().SceneSettings.TransitionScene.Name,
              UnityEngine.SceneManagement.LoadSceneMode.Single);
          while (!transitionLevelTask.isDone) {
            SetProgress(transitionLevelTask.progress);
            yield return null;
          }
          NextDownload();

          if (gameController && gameController.DownloadController) {
            gameController.DownloadController.ClearPendingRequests();
          }
          if (bundleManager) {
            Log("Unloading bundles");
            if (GameClient.Instance && GameClient.Instance.Shouter != null) {
              GameClient.Instance.Shouter.UnregisterBanks(LoadedBanks);
            }
            LoadedBanks.Clear();
            foreach (var bundle in LoadedBundles) {
              bundleManager.UnLoadAssetBundle(bundle, true);
            }
            LoadedBundles.Clear();
          }
          yield return StartCoroutine(UnloadUnusedAssets());

          if (!interrupt) {
            if (bundleManager != null && travelData.MasterBundles != null) {
              List<AssetBundleManager.BundleConfig> bundles = GetAllBundles(travelData);
              yield return StartCoroutine(LoadBundles(bundles));
              // The merged list is recorded after LoadBundles returns, whatever the result, so the
              // next travel unloads these bundles.
              LoadedBundles.AddRange(bundles);
              // Banks are built from the same bundles, but only registered and tracked when a
              // Shouter exists.
              List<CommonShouterBankFromBundle> banks = ShouterBankFromBundle<CommonShouterBankFromBundle>.CreateBanksFromBundleList(bundles);
              if (GameClient.Instance.Shouter != null) {
                foreach (CommonShouterBankFromBundle bank in banks) {
                  GameClient.Instance.Shouter.RegisterBank(bank);
                  LoadedBanks.Add(bank);
                }
              }
            }
          } else {
            Warn("[INTERRUPTED] Loading bundles");
          }

          if (!interrupt) {
            Log("Loading scene");
            AsyncOperation loadingTask = Redirector.LoadSceneAsync(
                travelData.SceneName,
                UnityEngine.SceneManagement.LoadSceneMode.Single);
            while (!loadingTask.isDone) {
              SetProgress(loadingTask.progress);
              yield return null;
            }
            NextDownload();
            // Waits until CurrentScene is set again or an interrupt arrives; without a
            // GameController there is no wait.
            while (gameController != null && gameController.CurrentScene == null && !interrupt) {
              yield return null;
            }
            yield return new WaitForSeconds(0.1F);
            Log("Scene loaded");
          } else {
            Warn("[INTERRUPTED] Loading scene");
          }
        }

        // Close loading screen and begin intro transition once the new scene is instantiated.
        using (ScopeStat<TravelStatFinal>.Create(travelData.SceneName)) {
          // Only the last queued travel finishes scene setup and plays the outro; when a newer
          // request is waiting, the popup and dim stay up for it.
          if (pendingTravels.Count == 1 && travelState == TravelState.Outro && gameController) {
            IsPreparingScene = true;
            if (gameController) {
              gameController.NotifyTravelNewSceneLoaded(prevScene, travelData.SceneName);
            }

            bool sceneSetupFinished = false;

            if (gameController.CurrentScene) {
              gameController.CurrentScene.StartTravelCompleteTasks(() => {
                // The catch keeps a failing scene callback from leaving sceneSetupFinished false,
                // which would hold the wait below until an interrupt.
                try {
                  if (gameController && gameController.CurrentScene != null) {
                    gameController.CurrentScene.TravelFinished();
                    gameController.ConsumeInitialConnection();
                  }
                } catch (Exception e) {
                  Fatal("Scene travel finished with errors", e);
                }

                sceneSetupFinished = true;
              });
            }

            while (!sceneSetupFinished && !interrupt) {
              yield return null;
            }

            if (!interrupt) {
              if (gameController) {
                gameController.NotifyTravelComplete(prevScene, travelData.SceneName);
              }
              Log("Level outro");
              yield return StartCoroutine(PerformOutro());
              if (gameController) {
                gameController.NotifyTravelOutroComplete(prevScene, travelData.SceneName);
              }
              // Progress state is zeroed once the outro has hidden the bar.
              downloadSteps = 0;
              currentStep = 0;
              downloadProgress = 0.0f;

              // Scene Travel is complete. Notify others. (e.g. UI/general services postload)
              if (travelData.OnFinished != null) {
                travelData.OnFinished();
              }
            }
          }
          // A second unload releases what the new scene's setup left unreferenced.
          yield return StartCoroutine(UnloadUnusedAssets());
        }
      }
      // Clearing right after firing means handlers added during this travel run only once.
      if (OnTravelFinished != null) {
        OnTravelFinished();
        OnTravelFinished = null;
      }
      onTravelFinished();
      yield return null;
    }


    /// <summary>
    /// Merges the BundleList of each master bundle in order through AddUniqueRange; InitProgress
    /// counts the result and the main stage loads it.
    /// </summary>
    static List<AssetBundleManager.BundleConfig> GetAllBundles(TravelConfig travelData) {
      List<AssetBundleManager.BundleConfig> masterBundleList = new List<AssetBundleManager.BundleConfig>();
      foreach (AssetBundleManager.MasterBundleConfig center in travelData.MasterBundles) {
        masterBundleList.AddUniqueRange(center.BundleList);
      }
      return masterBundleList;
    }

    /// <summary>
    /// Shows the intro outside the queue and marks traveling; EnsureTravelState clears the flag
    /// later if no travel was queued.
    /// </summary>
    public void PerformIntro(TravelStyle travelStyle, Action onFinished = null) {
      IsTraveling = true;
      StartCoroutine(PerformIntroTask(travelStyle, onFinished));
    }

    private TravelStyle introStyle = null;

    /// <summary>
    /// While introStyle is set it only calls onFinished. Otherwise it removes leftovers tagged
    /// TransitionManager, including an old dim, then waits on a counter of two tasks, popup and
    /// dim, each decremented by its callback or at once when skipped.
    /// </summary>
    System.Collections.IEnumerator PerformIntroTask(TravelStyle travelStyle, Action onFinished = null) {
      if (introStyle == null) {
        GameObject[] oldFaders = GameObject.FindGameObjectsWithTag("TransitionManager");
        for (int i = oldFaders.Length - 1; i >= 0; i--) {
          Utils.Destroy(oldFaders[i], 0);
        }
        introStyle = travelStyle;

        int introTasks = 2;
        if (introStyle.ShowLoading && !TaldaRio.UI.SplashScreen.IsSplashVisible()) {
          // The popup dims the screen itself only when there is no fade dim.
          ShowLoadingPopup(() => introTasks--, introStyle.LoadingMsg, introStyle.FadeTime <= 0);
        } else {
          introTasks -= 1;
        }

        if (introStyle.FadeTime > 0) {
          ShowLoadingDim(() => introTasks--, introStyle);
        } else {
          introTasks -= 1;
        }

        while (introTasks > 0) {
          yield return null;
        }

        Popup.ResetDepth();
      }
      onFinished.SafeInvoke();
    }

    /// <summary>
    /// Waits only for the popup to close; the dim fade-out keeps running without being awaited.
    /// </summary>
    System.Collections.IEnumerator PerformOutro() {
      int introTasks = 1;
      HideLoadingPopup(() => introTasks--);
      HideLoadingDim();
      while (introTasks > 0) {
        yield return null;
      }
    }

    /// <summary>
    /// downloadSteps is the bar's divisor and currentStep the count of finished steps;
    /// downloadProgress is the highest fraction shown so far.
    /// </summary>
    int downloadSteps = 0;
    int currentStep = 0;
    float downloadProgress = 0.0f;
    float initialProgress = 0.0f;
    float progressScale = 0.0f;
    /// <summary>
    /// Example: three merged master bundles, a two-bundle loading bundle, ShowLoading true and no
    /// splash give 3 + 2 + 3 = 8 steps; InitialProgress 0.2 gives a scale of 0.8.
    /// </summary>
    public void InitProgress(TravelConfig travelData) {
      if (LoadingBundle == null) {
        LoadingBundle = travelData.LoadingBundle;
      }
      var masterBundleList = GetAllBundles(travelData);
      downloadSteps = (travelData.MasterBundles != null ? masterBundleList.Count : 0) +
        (TaldaRio.UI.SplashScreen.IsSplashVisible() || LoadingBundle == null ? 0 : LoadingBundle.BundleList.Count);
      downloadSteps += 3;
      if (!travelData.Style.ShowLoading && !TaldaRio.UI.SplashScreen.IsSplashVisible()) {
        downloadSteps += 1;
      }
      currentStep = 0;
      // Starting at -1 lets the first SetProgress call, even with 0, pass the increase check.
      downloadProgress = -1.0f;

      initialProgress = Mathf.Clamp01(travelData.InitialProgress);
      progressScale = 1.0f - initialProgress;

      if (TaldaRio.UI.SplashScreen.IsSplashVisible()) {
        TaldaRio.UI.SplashScreen.ShowLoadingBar();
        TaldaRio.UI.SplashScreen.UpdateLoadingProgress(initialProgress);
      } else if (loadingPopup) {
        loadingPopup.SetProgress(initialProgress);
      }
    }
    /// <summary>
    /// Example with 8 steps, initial 0.2: at step 4 with progress 0.5, (4 + 0.5) / 8 = 0.5625 and
    /// the bar shows 0.2 + 0.5625 * 0.8 = 0.65. Lower values are ignored, and with initial 1
    /// nothing updates.
    /// </summary>
    public void SetProgress(float progress) {
      if (initialProgress < 1.0f) {
        float totalProgress = (currentStep + progress) / downloadSteps;
        if (totalProgress > downloadProgress) {
          downloadProgress = totalProgress;
          float newProgress = initialProgress + (downloadProgress * progressScale);
          if (TaldaRio.UI.SplashScreen.IsSplashVisible()) {
            TaldaRio.UI.SplashScreen.UpdateLoadingProgress(newProgress);
          } else if (loadingPopup) {
            loadingPopup.SetProgress(newProgress);
          }
        }

      }
    }
    /// <summary>
    /// Example: at step 2 of 8 it fills the bar to 3/8, then moves to step 3; the clamp keeps extra
    /// calls from passing downloadSteps.
    /// </summary>
    public void NextDownload() {
      SetProgress(1.0f);
      currentStep = Mathf.Clamp(currentStep + 1, 0, downloadSteps);
    }

    /// <summary>
    /// If the popup system does not show the popup, onFinished runs at once so the intro counter
    /// still reaches zero. The init callback marks the popup persistent, stops it unloading assets
    /// on close and stores it for progress updates.
    /// </summary>
    public void ShowLoadingPopup(Action onFinished, string message = null, bool applyDim = true) {
      if (!node.ShowLoading(
          message ?? Locales.Instance.Get(DEFAULT_LOADING_MSG),
          LOADING_POPUP_TAG, (PopupLoading popup) => {
            popup.SetDim(applyDim);
            popup.UnloadAssetsOnClose = false;
            popup.gameObject.MakePersistent();
            loadingPopup = popup;
            loadingPopup.SetProgress(0f);
          }, (PopupLoading popup) => {
            onFinished();
          })) {
        onFinished();
      }
    }

    /// <summary>
    /// OK runs onRetry and any other result runs onCancel. The dialog goes to the same sorting
    /// layer as the dim, raised by 1000, so it draws above it, and it captures input.
    /// </summary>
    protected virtual void ShowErrorDialog(Action onRetry, Action onCancel, string title, string message,
        bool locale = true, string popupTag = null) {
      node.ShowDialog(title, message,
                      (PopupGeneric.ResultCode result) => {
                        if (result == PopupGeneric.ResultCode.RESULT_OK) {
                          onRetry();
                        } else {
                          onCancel();
                        }
                      },
                      false, locale, popupTag, onInit: (PopupGeneric dialog) => {
                        GameObject pop = dialog.GetGameObjectSafe();
                        pop.SetSortingLayerRecursively("System popups");
                        pop.IncSortingOrderRecursively(incBy: 1000);
                        dialog.AlwaysCaptureInput = true;
                      });
    }

    private void ShowDownloadError(Action onRetry, Action onCancel) {
      ShowErrorDialog(onRetry, onCancel, "PopupError.GenericTitle", "PopupGeneric.FailedToLoadRequiredContent");
    }

    /// <summary>
    /// onFinished is tied to OnPreDestroy, so it runs when the popup is actually going away, not
    /// when Close is called.
    /// </summary>
    public void HideLoadingPopup(Action onFinished = null) {
      if (loadingPopup) {
        loadingPopup.OnPreDestroy += (_) => {
          if (onFinished != null) {
            onFinished();
          }
        };
        loadingPopup.Close();
        loadingPopup = null;
      } else if (onFinished != null) {
        onFinished();
      }
    }

    GameObject loadingDim;

    public void ShowLoadingDim(Action onFinished, TravelStyle style) {
      try {
        // The finally clears the field even if Destroy throws.
        if (loadingDim != null) {
          Destroy(loadingDim);
          loadingDim = null;
        }
      } finally {
        loadingDim = null;
      }
      // Create a 1x1 texture of the fade color
      Texture2D texture = new Texture2D(1, 1);
      texture.SetPixel(0, 0, style.FadeColor);
      texture.Apply();

      loadingDim = new GameObject("TravelerLoadingDim");
      loadingDim.tag = "TransitionManager";
      loadingDim.transform.parent = transform;

      SpriteRenderer spriteRenderer = loadingDim.AddComponent<SpriteRenderer>();
      Rect spriteRect = new Rect(0, 0, texture.width, texture.height);
      // One pixel at one pixel per unit makes the sprite one world unit wide, so the scale
      // PositionDim sets is its size in world units.
      Sprite sprite = Sprite.Create(texture, spriteRect, new Vector2(0.5f, 0.5f), 1);

      spriteRenderer.sortingLayerName = "System popups";
      spriteRenderer.sortingOrder = 0;
      spriteRenderer.material.mainTexture = texture;
      spriteRenderer.sprite = sprite;
      Color litColor = style.FadeColor;
      // The dim starts fully transparent and is revealed by the fade-in.
      litColor.a = 0.0f;
      spriteRenderer.color = litColor;
      PositionDim();

      // With a splash showing, the fade is skipped and the task reports done at once.
      if (TaldaRio.UI.SplashScreen.IsSplashVisible()) {
        onFinished();
      } else {
        NodeActionFadeIn fader = NodeActionFadeIn.Create(style.FadeTime);
        node.RunAction(fader.OnEnd((NodeAction a) => {
          node.SetOpacity(1.0F);
          onFinished();
        }));
      }
    }

    void PositionDim() {
      tk2dCamera c = ScreenUtils.GetGameCamera().GetComponent<tk2dCamera>();
      // Scales the one-unit sprite to the camera's screen extents plus 16 units each way, centred
      // at the origin.
      loadingDim.transform.position = new Vector3(0, 0, 0);
      loadingDim.transform.localScale = new Vector3(c.ScreenExtents.width + 16.0F, c.ScreenExtents.height + 16.0F, 1.0f);
    }

    public void HideLoadingDim(Action onFinished = null) {
      if (loadingDim != null) {
        // Uses introStyle's FadeTime, so it relies on the intro that created the dim having set
        // introStyle.
        NodeActionFadeOut fader = NodeActionFadeOut.Create(introStyle.FadeTime);
        NodeActionInvoke removeDim = NodeActionInvoke.Create(() =>
            Destroy(loadingDim));
        node.RunAction(NodeActionSequence.Create(fader, removeDim).OnEnd(
            (NodeAction a) => {
          if (onFinished != null) {
            onFinished();
          }
        }));
      } else if (onFinished != null) {
        onFinished();
      }
    }

    /// <summary>
    /// Destroys the dim and popup immediately, with no fade, when Interrrupt asks for it.
    /// </summary>
    public void ClearUI() {
      if (loadingDim.ValidGameObject()) {
        Destroy(loadingDim);
      }
      if (loadingPopup.ValidGameObject()) {
        Destroy(loadingPopup.gameObject);
      }
    }

    /// <summary>
    /// Set by ShowLoadingPopup's init callback and nulled by HideLoadingPopup; progress goes here
    /// when no splash is showing.
    /// </summary>
    PopupLoading loadingPopup;
  }
}
