namespace TaldaRio
{
    using System;
    using TaldaRio.Extensions;
    using TaldaRio.Helpers.CrossPlatform;
    using Sfs2X.Entities.Data;
    using UnityEngine;

    /// <summary>
    /// Flags used to identify a class
    /// based on PersistentSingleton.
    /// </summary>
    public abstract class PersistentSingletonFlag { }

    /// <summary>
    /// Show the object in the hierarchy,
    /// default behavior.
    /// </summary>
    public class ShowInHierarchy : PersistentSingletonFlag, IShowInHierarchy { }

    /// <summary>
    /// Show the object in the hierarchy,
    /// but don't create a new object if one
    /// does not exist.
    /// </summary>
    public class ShowInHierarchyNoSpawn : ShowInHierarchy, ICanNotSpawn { }

    /// <summary>
    /// Hide the object in the hierarchy. Not quite
    /// full DontDestroyOnLoad behavior.
    /// </summary>
    public class HideInHierarchy : PersistentSingletonFlag, IHideInHierarchy { }

    /// <summary>
    /// Hide the object in the hierarchy,
    /// but don't create a new object if
    /// one does not already exist.
    /// </summary>
    public class HideInHierarchyNoSpawn : HideInHierarchy, ICanNotSpawn { }

    /// <summary>
    /// Reuse the same GameObject container.
    /// </summary>
    public class ReuseGameObject : PersistentSingletonFlag, IReuseGameObject { }

    /// <summary>
    /// Holds static values used by PersistentSingleton.
    /// </summary>
    public class PersistentSingletonStatics
    {
        public static GameObject Container;
    }

    /// <summary>
    /// Creates A Singleton instance of a MonoBehaviour.
    /// To use this base class in your project, do this:
    /// 
    /// public class MyManager : PersistentSingleton<MyManager, ShowInHierarchy>
    /// 
    /// T1 is the program type for your class instance.
    /// T2 is a behavior flag. E.g., HideInHierarchy.
    /// 
    /// DOCUMENTATION OVERVIEW:
    /// __________________________________________
    /// 
    /// AWAKE: Implement OnAwake() in your derived class.
    /// 
    /// START: Implement OnStart() in your derived class.
    /// 
    /// The Mono callbacks only forward to the On... methods
    /// on the registered singleton instance.
    /// 
    /// APP QUIT: Implement OnAppQuit()
    /// 
    /// PAUSE/RESUME: Implement OnPause()
    /// 
    /// Use PersistentSingleton.IsReady to know that Start()
    /// has finished executing on the singleton object.
    /// </summary>
    public class PersistentSingleton<T1, T2> : MonoBehaviour
        where T1 : PersistentSingleton<T1, T2>
        where T2 : PersistentSingletonFlag
    {
        #region Create Callback Pattern
        public delegate void OnSingletonDestroyedDelegae();

        public OnSingletonDestroyedDelegae OnSingletonDestroyed;

        public delegate void OnPostAwakeDelegate();

        public static OnPostAwakeDelegate OnPostAwake;

        public delegate void OnPostStartDelegate();

        public static OnPostStartDelegate OnPostStart;


        #endregion

        #region Private Properties

        protected static T1 _instance { get; private set; }

        #endregion

        #region Public Properties
        /// <summary>
        /// True once the singleton has shut down.
        /// While it is set, Instance returns null.
        /// </summary>
        public static bool IsDead { get; private set; }

        /// <summary>
        /// Use this property if you are dealing
        /// with a recursion order problem. This property
        /// will notify you when Start() has executed for the
        /// singleton that is being execute based on the static
        /// T1 type. So, if you use MyClass : PersistentSingleton<...>
        /// this property will be globally set for all into the environment
        /// for all PersistentSingleton<MyClass>. Easy eh?.
        /// </summary>
        public static bool IsReady { get; private set; }

        /// <summary>
        /// Get the instance of the singleton.
        /// </summary>
        /// <value>The instance.</value>
        public static T1 Instance
        {
            get
            {
                // After shutdown no lookup or spawning happens, so a late access during quit
                // cannot recreate the object.
                if (IsDead)
                {
                    return null;
                }

                // Look for an existing object first, build a new one otherwise.
                return _instance ?? TryToFindObject() ?? BuildNewInstance();
            }
            private set
            {
                _instance = value;
            }
            
        }
        #endregion

        /* Defines the relationship within the game environment to the separate scenes*/
        #region The AWAKE Stuff
        void Awake()
        {
            T1 instance;

            instance = this as T1;

            // The first instance to wake up claims the static slot; any later copy is destroyed
            // below.
            if (_instance == null) // If the registered instance is null the set it to this instance.
            {
                _instance = instance;

                // The cast fails when this component is not actually a T1, leaving the slot empty.
                if (_instance != null)
                {
                    SetupInstance();

                    //Broadcast instantiation of the singleton now that the creational base class is complete.
                    if (OnPostAwake != null)
                        OnPostAwake();
                }
            }
            else if (instance != _instance)
            {
                Utils.Destroy(gameObject);  // Destroy any and all other singletons that are not registered as the singleton static instance reference. (THERE CAN BE ONLY ONE!)
            }

            // Only the registered instance subscribes to travel events; the removal before each
            // add keeps a repeated Awake from subscribing twice.
            if (instance == _instance)
            {
                {
                    GameController.OnTravelStart -= OnTravelToSceneStarted;
                    GameController.OnTravelStart += OnTravelToSceneStarted;
                    GameController.OnTravelComplete -= OnTravelToSceneCompleted;
                    GameController.OnTravelComplete += OnTravelToSceneCompleted;
                    OnAwake();
                }
            }
        }

        protected virtual void OnAwake()
        {
            // Derived classes that override OnAwake should call the base, or node stays null.
            node = this.GetOrAddComponent<Node>();  // Add a node by default.
        }

    #endregion


        #region START
        /// <summary>
        /// Sets the IsReady flag.
        /// </summary>
        void Start()
        {
            // Copies that were destroyed in Awake may still get Start in the same frame, so they
            // are filtered out here.
            if (_instance == this)
            {
                /*Broadcast that the singleton startup has finished.*/
                if (OnPostStart != null)
                    OnPostStart();

                // Once we reach this point we should be able to guarantee that the SINGLETON instance is usable.
                IsReady = true;
                // IsReady is set before OnStart runs, so code inside OnStart already sees the
                // singleton as ready.
                OnStart();
            }
        }

        protected virtual void OnStart()
        {
        }

        #endregion


        protected Node node;

        /* Executes cleanup after all core events and updates
         * have been called by Unity. The last method to
         * be executed for a given tick. */
        #region LATEUPDATE

        void LateUpdate()
        {
            if (_instance == this)
                OnLateUpdate();
        }


        /*__________________ COMMON SINGLETON METHODS __________________*/

        protected virtual void OnLateUpdate()
        {
        }

        #endregion


        /*Executes cleanup routines.*/
        #region Destoryed & Shutdown

        void OnDestroy()
        {
            // Both this and OnApplicationQuit can fire; ConditionalShutdown checks IsDead so
            // OnShutdown runs once.
            if (OnSingletonDestroyed != null)
                OnSingletonDestroyed();
        }

        // Called by Unity during quit
        void OnApplicationQuit()
        {
            if (_instance == this)
                OnAppQuit();

            // Sometimes this event is not triggered on objects
            // so its illogical to wait when we can just call
            // the shutdown early.
            if (OnSingletonDestroyed != null)
                OnSingletonDestroyed();
        }

        protected virtual void OnAppQuit()
        {
        }

        #endregion


        /* Internal Pause and Resume Triggers.
         * All huge interruptions of the game environment.*/
        #region PAUSE AND RESUME

        // Called internally
        void OnApplicationPause(bool pauseStatus)
        {
            if (_instance == this)
                OnPause(pauseStatus);
        }

        protected virtual void OnPause(bool pauseStatus)
        {
        }

        #endregion

        #region Travel Callbacks

        protected virtual void OnTravelToSceneStarted(string currentScene, string newScene)
        {
        }

        protected virtual void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
            // Server listeners are registered again after each scene change completes.
            RegisterServerCommands();
        }
        #endregion

        #region Server Callbacks
        protected void SubscribeToServerEvent(string name, Action<ServerCommand> handler)
        {
            GameClient.Instance.RegisterServerListener(this, name, handler);
        }

        protected void SubscribeToServerExtension(string name, Action<ISFSObject> handler)
        {
            // Extension responses carry their payload under the "params" key; the handler receives
            // null if it is not an ISFSObject.
            GameClient.Instance.RegisterServerListener(this, name, command => handler(command.SmartFoxEvent.Params["params"] as ISFSObject));
        }

        protected void UnsubscribeToServerEvent(string name)
        {
            GameClient.Instance.UnregisterServerListener(this, name);
        }


        public virtual void RegisterServerCommands()
        {

        }

        #endregion

        /* Core Creational Methods for the Singleton. This region handles
         * static spawning for the singleton. New calls to a singleton will
         * first check the Instance property above to check
         * for an existing singleton. If it is there
         * it is returned. Otherwise an object in the scene
         * is looked up, and if none exists a new
         * instance is built.*/
        #region The CREATE stuff

        /// <summary>
        /// Gets the singleton instance. Note, that it can return null.
        /// </summary>
        /// <returns>The instance.</returns>
        public static T1 GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Identifies this singleton as central to the application.
        /// </summary>
        /// <returns>The be only one.</returns>
        public static T1 ThereCanBeOnlyOne()
        {
            return Instance;
        }


        static bool Hide()
        {
            // NoSpawn flags never hide, even when they also carry the hide flag.
            return !NoSpawn() && typeof(IHideInHierarchy).IsAssignableFromX(typeof(T2));
        }

        static bool ShouldReuseGameObject()
        {
            return typeof(IReuseGameObject).IsAssignableFromX(typeof(T2));
        }

        static bool NoSpawn()
        {
            return typeof(ICanNotSpawn).IsAssignableFromX(typeof(T2));
        }


        static T1 TryToFindObject()
        {
            // Assigns the static slot directly, so a scene object found here becomes the instance
            // without going through Awake.
            _instance = FindObjectOfType<T1>();

            if (_instance != null)
            {
                PSLog.D(CommonLogCategories.PersistentSingleton, true)(PSLog.Format("Found {0}", new object[] { _instance.name }));

                SetupInstance();
            }

            return _instance;
        }

        static T1 BuildNewInstance()
        {
            if (NoSpawn())
            {
                // With a no-spawn flag this returns null when nothing was found.
                return _instance;
            }

            bool reuse = ShouldReuseGameObject();

            // Reusing singletons share one container, created by the first of them and named after
            // PersistentSingletonStatics.
            GameObject container =
                reuse && PersistentSingletonStatics.Container != null
                    ? PersistentSingletonStatics.Container
                    : new GameObject();

            if (reuse)
            {
                if (PersistentSingletonStatics.Container == null)
                {
                    PersistentSingletonStatics.Container = container;
                    PersistentSingletonStatics.Container.name =
                        $"{typeof(PersistentSingletonStatics)}.Container";
                }
            }
            else
            {
                container.name = $"{typeof(T1)}";
                container.hideFlags = Hide() ? HideFlags.HideInHierarchy | HideFlags.HideAndDontSave : container.hideFlags;
            }

            // AddComponent runs Awake immediately; because _instance is still null at that point,
            // Awake registers and sets up the new component before this assignment.
            _instance = container.AddComponent<T1>();

            PSLog.D(CommonLogCategories.PersistentSingleton, true)(PSLog.Format("Building new {0}", new object[] { typeof(T1).ToString() }));

            return _instance;
        }

        protected GameObject CreateChildGameObject(string goName)
        {
            return new GameObject($"{typeof(T1)}.{goName}");
        }

        static void SetupInstance()
        {
            _instance.hideFlags = Hide() ? HideFlags.HideInHierarchy | HideFlags.HideAndDontSave : _instance.hideFlags;

            _instance.OnSingletonDestroyed += _instance.ConditionalShutdown;

            if (Application.isPlaying)
            {
                // Only while playing, so editor-time lookups do not mark objects persistent.
                _instance.gameObject.MakePersistent();
            }
        }

        void ConditionalShutdown()
        {
            if (IsDead == false)
            {
                OnShutdown();
            }
        }

        protected virtual void OnShutdown()
        {
            // Once set, IsDead is never cleared in this class, so Instance stays null for the rest
            // of the session.
            IsDead = true;

            GameController.OnTravelComplete -= OnTravelToSceneCompleted;
            GameController.OnTravelStart -= OnTravelToSceneStarted;
        }
        #endregion
    }
}
