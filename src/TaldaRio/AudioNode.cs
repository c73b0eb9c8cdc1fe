/*
 * Wraps one AudioSource loaded through AudioManager so a node can play, stop, mute and swap its
 * sound as either sfx or music. Init takes a snapshot of whether that class is enabled and of its
 * default volume. Play, SwitchToOther and UnMute then work from currentVolume, which Mute leaves
 * unchanged.
 */
using UnityEngine;
using System;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class AudioNode : Node
    {
        public AudioSource source { get; private set; }

        private AudioManager manager;
        private bool isSfx;
        private bool audioEnabled;
        private float defaultVolume;
        private float currentVolume;

        /// <summary>
        /// The enabled flag and default volume are read once here; later changes in AudioManager
        /// are not picked up by this node.
        /// </summary>
        public void Init(string key, bool loop = false, bool sfx = true)
        {
            isSfx = sfx;
            manager = AudioManager.Instance;
            source = manager.LoadSound(key, loop);

            audioEnabled = !isSfx ? PersistentSingleton<AudioManager, ReuseGameObject>.Instance.IsMusicEnabled() : PersistentSingleton<AudioManager, ReuseGameObject>.Instance.IsSfxEnabled();
            defaultVolume = !isSfx ? PersistentSingleton<AudioManager, ReuseGameObject>.Instance.DefaultBackgroundVolume : PersistentSingleton<AudioManager, ReuseGameObject>.Instance.DefaultSFXVolume;
            currentVolume = defaultVolume;
        }

        /// <summary>
        /// Does nothing when the class was disabled at Init, the volume is 0 or no clip is loaded;
        /// -1 selects the default volume, which is then remembered as currentVolume.
        /// </summary>
        public void Play(float volume = -1f)
        {
            if (!audioEnabled || volume == 0 || source.IsNull() || source.clip.IsNull())
            {
                return;
            }

            source.Stop();
            currentVolume = volume != -1f ? volume : defaultVolume;
            source.volume = currentVolume;
            source.Play();
        }

        public void Stop()
        {
            source.Stop();
        }

        /// <summary>
        /// Tries key, then fallbackKey; if neither loads, the current source is kept and nothing
        /// changes. Otherwise the old component is stopped and destroyed, the new one loops only
        /// for music, and it plays at newVolume or, for -1, at the previous currentVolume.
        /// </summary>
        public void SwitchToOther(string key, string fallbackKey = "", float newVolume = -1f, bool loop = false)
        {
            var newSource = AudioManager.Instance.LoadSound(key, loop);
            if (newSource == null)
            {
                newSource = AudioManager.Instance.LoadSound(fallbackKey, loop);
                if (newSource == null) return;
            }

            currentVolume = newVolume == -1f ? currentVolume : newVolume;

            source.Stop();
            UnityEngine.Object.Destroy(source);

            source = newSource;
            source.loop = !isSfx;
            source.volume = currentVolume;
            // Plays at the currentVolume set just above.
            Play(currentVolume);
        }

        /// <summary>
        /// Sets volume 0 without touching currentVolume, so UnMute restores the level last played.
        /// </summary>
        public void Mute()
        {
            source.volume = 0f;
        }

        public void UnMute()
        {
            source.volume = currentVolume;
        }
    }
}
