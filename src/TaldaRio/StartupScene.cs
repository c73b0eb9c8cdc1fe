/*
 * Bootstraps the game. Awake starts the profiling timers, makes the UI event system persistent,
 * instantiates the AndroidImmersiveMode resource and keeps the screen on. The Start coroutine then
 * waits for a storage-permission check and a free-disk-space check, each polled until it passes.
 * After that it creates the persistent camera and splash singletons, sets the tk2d platform,
 * initializes prefs and logging, and loads subsystems through a loader type named in project
 * settings. It clears the asset cache when the version changed and finally initializes Firebase,
 * whose callback loads the entry scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TaldaRio.Helpers.CrossPlatform;
using TaldaRio.Plugins.FirebaseIntegration;
using TaldaRio.IOC;
using TaldaRio.Profiling;
using TaldaRio.UI;
using TaldaRio.Extensions;
using PriroVio;

namespace TaldaRio
{
    public class StartupScene : MonoBehaviour
    {
        /// <summary>
        /// WaitingForUserResponse has no case in the loops, so they idle a frame at a time until a
        /// callback moves the state.
        /// </summary>
        private enum DiskCheckState
        {
            WaitingForUserResponse,
            RequestUserResponse,
            DiskOk,
        }
        private enum DiskPermissionState
        {
            WaitingForUserResponse,
            RequestUserResponse,
            WaitSomeTime,
            PermissionOk,
        }

        [Header("Initial Splash")]
        public Image SplashImage;

        [Header("Unity UI Events")]
        public EventSystem Events;

        #region Sd Card Utilities
        IEnumerator CheckSDCardPermissions()
        {
            DiskPermissionState checkState = DiskPermissionState.RequestUserResponse;
            while (checkState != DiskPermissionState.PermissionOk)
            {
                switch (checkState)
                {
                    case DiskPermissionState.RequestUserResponse:
                        // Returns true when permission is already granted; otherwise the loop
                        // parks until a callback either requests a fresh check at once or
                        // schedules a one-second wait before the next check.
                        if (ApplicationHelpers.CheckAcceptedDiskPermissionWithError(
                            () => { checkState = DiskPermissionState.RequestUserResponse; },
                            () => { checkState = DiskPermissionState.WaitSomeTime; })) 
                        { 
                            checkState = DiskPermissionState.PermissionOk; 
                        }
                        else
                        {
                            checkState = DiskPermissionState.WaitingForUserResponse;
                        }
                        break;
                    case DiskPermissionState.WaitSomeTime:
                        yield return new WaitForSeconds(1.0f);
                        checkState = DiskPermissionState.RequestUserResponse;
                        break;
                }
                // Yields on every pass, so the polling never blocks a frame.
                yield return null;
            }
        }

        IEnumerator CheckDiskSpace()
        {
            DiskCheckState checkState = DiskCheckState.RequestUserResponse;
            while (checkState != DiskCheckState.DiskOk)
            {
                switch (checkState)
                {
                    case DiskCheckState.RequestUserResponse:
                        // Same pattern as the permission check, using the required space from
                        // project settings; its only callback leads to a fresh check.
                        if (ApplicationHelpers.CheckAvailableDiskSpaceWithError(BaseSettings<ProjectSettings>.GetInstance().GameSettings.RequiredDiskSpace,
                            () => { checkState = DiskCheckState.RequestUserResponse; })) { checkState = DiskCheckState.DiskOk; }
                        else { checkState = DiskCheckState.WaitingForUserResponse; }
                        break;
                }
                yield return null;
            }
        }
        #endregion

        public void Awake()
        {
            ScriptProfiler.Init();
            ScriptProfiler.Start<StartupStat>();
            ScriptProfiler.Start<StartupSceneStat>();

            if (Events)
            {
                Events.MakePersistent();
            }
            Instantiate(Redirector.LoadResource("AndroidImmersiveMode"));
            PSPluginController.KeepScreenAlwaysOn();
        }

        IEnumerator Start()
        {
            // Both checks must finish before anything else in Start runs, and if either never
            // passes, startup waits here.
            yield return StartCoroutine(CheckSDCardPermissions());

            yield return StartCoroutine(CheckDiskSpace());

            PersistentSingleton<CameraHandler, ShowInHierarchy>.GetInstance();
            PersistentSingleton<SplashScreen, ShowInHierarchy>.GetInstance();

            tk2dSystem.CurrentPlatform = AdminGameMenu.GetTk2dPlatform();

            Prefs.Init();

            PSLog.Init();

            StartSubsystems();

            StartupVersionChecks();

            PersistentSingleton<FirebasePlugin, ShowInHierarchy>.Instance.Init(
                (success) =>
                {
                    ScriptProfiler.Start<StartupToEntryStat>();
                    SceneManager.LoadScene(BaseSettings<ProjectSettings>.GetInstance().SceneSettings.EntryScene.Name);
                    ScriptProfiler.Stop<StartupSceneStat>();
                });
        }

        private void StartSubsystems()
        {
            var projectSettings = BaseSettings<ProjectSettings>.GetInstance();
            // The loader type comes from settings and is built with its parameterless constructor;
            // the as-cast yields null if that type does not implement ISubsystemLoader.
            var subsystemLoader = Activator.CreateInstance(projectSettings.GameSettings.SubsystemSettings.SubsystemLoaderClass.AsType()) as ISubsystemLoader;
            subsystemLoader.LoadSubsystems();
        }

        private void StartupVersionChecks()
        {
            if (ProjectSettings.HasVersionChanged())
            {
                Caching.ClearCache();
            }
        }
    }
}
