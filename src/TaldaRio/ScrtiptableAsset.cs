using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Base of the game's data assets (ScriptableObjects) of type T, loaded from Resources by path.
    /// </summary>
    public abstract class ScrtiptableAsset<T> : ScriptableObject where T : ScrtiptableAsset<T>
    {
        /// <summary>
        /// The asset at path under Resources, or null when there is none.
        /// </summary>
        public static T LoadAsset(string path)
        {
            return Resources.Load<T>(path);
        }

        private void Awake()
        {
            OnAwake();
        }

        /// <summary>
        /// Called when the asset is created or loaded.
        /// </summary>
        protected virtual void OnAwake()
        {
        }
    }
}
