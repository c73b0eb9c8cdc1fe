/*
 * Holds one named SimpleMutex for each of five scene concerns: ads, minigame, camera freeze, input
 * blocking and reconnecting. Instance properties expose this object's mutexes; the static ones
 * reach the set owned by the GameClient singleton so code without a reference can still take them,
 * returning null when that client or its Mutexes is absent.
 */
namespace TaldaRio
{
    using UnityEngine;
    using Jobs;

    public class SceneMutexes
    {
        /// <summary>
        /// These names are passed to the mutex constructors below, one per mutex.
        /// </summary>
        public const string ADS_MUTEX_NAME = "ADS";
        public const string MINIGAME_MUTEX_NAME = "MINIGAME";
        public const string CAMERA_FREEZE_MUTEX_NAME = "CAMERA_FREEZE";
        public const string BLOCK_INPUT_MUTEX_NAME = "BLOCK_INPUT";
        public const string RECONNECT_MUTEX_NAME = "RECONNECT";

        /// <summary>
        /// Created with the object and never replaced, so each SceneMutexes instance keeps the same
        /// five mutexes for its lifetime.
        /// </summary>
        private readonly SimpleMutex adsMutex                           = new SimpleMutex(ADS_MUTEX_NAME);
        private readonly SimpleMutex miniGameMutex                      = new SimpleMutex(MINIGAME_MUTEX_NAME);
        private readonly SimpleMutex cameraFreezeMutex                  = new SimpleMutex(CAMERA_FREEZE_MUTEX_NAME);
        private readonly SimpleMutex blockInputMutex                    = new SimpleMutex(BLOCK_INPUT_MUTEX_NAME);
        private readonly SimpleMutex reconnectMutex                     = new SimpleMutex(RECONNECT_MUTEX_NAME);

        /// <summary>
        /// The first test uses Unity's object truth check, so a destroyed GameClient also yields
        /// null; callers must handle null before locking.
        /// </summary>
        public static SimpleMutex AdsMutexStatic =>                     PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Mutexes != null ? PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Mutexes.adsMutex : null;
        public SimpleMutex AdsMutex =>                                  adsMutex;

        public static SimpleMutex MiniGameMutexStatic =>                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Mutexes != null ? PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Mutexes.miniGameMutex : null;
        public SimpleMutex MiniGameMutex =>                             miniGameMutex;

        /// <summary>
        /// Same pattern as AdsMutexStatic but read through the public property rather than the
        /// field; both return the same mutex.
        /// </summary>
        public static SimpleMutex CameraFreezeMutexStatic =>            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Mutexes != null ? PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Mutexes.CameraFreezeMutex : null;
        public SimpleMutex CameraFreezeMutex =>                         cameraFreezeMutex;

        public static SimpleMutex BlockInputMutexStatic =>              PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Mutexes != null ? PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Mutexes.BlockInputMutex : null;
        public SimpleMutex BlockInputMutex =>                           blockInputMutex;

        public static SimpleMutex ReconnectMutexStatic =>               PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Mutexes != null ? PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Mutexes.ReconnectMutex : null;
        public SimpleMutex ReconnectMutex =>                            reconnectMutex;
    }
}
