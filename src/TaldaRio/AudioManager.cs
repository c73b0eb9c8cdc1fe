/*
 * Plays background music and sound effects by attaching AudioSource components to the singleton's
 * own GameObject, loading clips by key from a game or common resource folder under an Audio
 * subfolder. Volume fades are kept as FadingAudioSource entries: PlayFade adds them, and
 * OnLateUpdate advances them each frame, dropping entries that finish or stop playing and
 * destroying their sources when asked. Music and sfx on/off flags are restored from saved prefs on
 * awake and refreshed from user settings on sync and settings events. These flags gate the play
 * calls, and sfx are also blocked while traveling. Background music is crossfaded when its key
 * changes, and idle sources are destroyed after a scene change. QueuedShout plays one shout
 * through the game's shouter and then calls the next step of a chain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using System.IO;
using TaldaRio.Events;
using TaldaRio.Settings;

namespace TaldaRio
{
    /// <summary>
    /// Handles playing background music. Also holds the intro theme.
    /// </summary>
    public class AudioManager : PersistentSingleton<AudioManager, ReuseGameObject>
    {
        /// <summary>
        /// Subfolder placed between the game or common resource folder and the sound key when
        /// GetSoundPath builds a load path.
        /// </summary>
        public const string AUDIO_FOLDER = "Audio";
        public AudioSource bgSource;

        /// <summary>
        /// Copied from project music settings in OnAwake; the PlaySound and PlaySoundFadeIn
        /// overloads read the default sfx volume from project settings directly instead of from
        /// this field.
        /// </summary>
        public float DefaultSFXVolume;
        /// <summary>
        /// Copied from project music settings in OnAwake and used by PlayBackgroundMusic when no
        /// positive volume is given.
        /// </summary>
        public float DefaultBackgroundVolume;
        /// <summary>
        /// Clip name that SetSfxEnabled spares when silencing sfx, and the key PlayIntroTheme loads
        /// from the common folder.
        /// </summary>
        public const string INTRO_THEME = "talsavik-intro";

        public enum SoundClass
        {
            Sfx,
            Music
        }

        /// <summary>
        /// One volume ramp from InitialVolume to TargetVolume over FadeTime seconds, timed with
        /// Time.time from the moment Play is called; AudioManager keeps these in audioFadeList and
        /// advances them once per LateUpdate.
        /// </summary>
        private class FadingAudioSource
        {
            public readonly AudioSource Audio;
            public readonly float InitialVolume;
            public readonly float TargetVolume;
            public readonly float FadeTime;
            private bool stopOnFinish;

            /// <summary>
            /// Negative until Play runs, which makes ProcessFade report unfinished and leave the
            /// volume alone.
            /// </summary>
            private float fadeStartTime = -1f;

            public bool DestroyOnFinish
            {
                get;
                private set;
            }

            public FadingAudioSource(AudioSource audio, float initialVolume, float targetVolume, float fadeTime = 1f, bool stopOnFinish = false, bool destroyOnFinished = false)
            {
                this.Audio = audio;
                this.InitialVolume = initialVolume;
                this.TargetVolume = targetVolume;
                this.FadeTime = fadeTime;
                this.stopOnFinish = stopOnFinish;
                this.DestroyOnFinish = destroyOnFinished;
            }

            /// <summary>
            /// Restarts the clock even if the source is already playing, so a running source is
            /// faded without its clip restarting.
            /// </summary>
            public void Play()
            {
                fadeStartTime = Time.time;
                if (!Audio.isPlaying)
                {
                    Audio.Play();
                }
            }

            /// <summary>
            /// Applies the volume for the current time and returns true once the ramp is complete.
            /// </summary>
            public bool ProcessFade()
            {
                if (fadeStartTime < 0)
                {
                    return false;
                }

                // A zero or negative duration jumps straight to the target and counts as finished,
                // which also avoids dividing by zero below.
                if (FadeTime <= 0f)
                {
                    Audio.volume = TargetVolume;
                    return true;
                }

                // Clamping elapsed time to FadeTime makes progress reach exactly 1 once the time
                // is up, which the equality test below relies on. Example: InitialVolume 0,
                // TargetVolume 0.8, FadeTime 1 and 0.5 s elapsed give progress 0.5 and volume 0.4;
                // at 1.2 s elapsed progress is 1 and the volume is 0.8.
                float progress = Mathf.Clamp01(Mathf.Clamp(Time.time - fadeStartTime, 0, FadeTime) / FadeTime);
                Audio.volume = Mathf.Lerp(InitialVolume, TargetVolume, progress);
                bool finished = progress == 1f;

                // Stopping happens only on the frame that completes the fade; destroying is left
                // to the caller through DestroyOnFinish.
                if (finished && stopOnFinish)
                {
                    Audio.Stop();
                }

                return finished;
            }
        }

        private bool sfxEnabled;
        private bool musicEnabled;
        private float backgroundVolume;
        /// <summary>
        /// File name without extension of the clip bgSource holds; PlayBackgroundMusic compares
        /// against it to decide whether a new source must be loaded.
        /// </summary>
        private string backgroundKey = string.Empty;

        private string gameResourceFolder = string.Empty;
        private string commonResourceFolder = string.Empty;

        /// <summary>
        /// Active fades, at most one per AudioSource because PlayFade calls StopFade before adding.
        /// </summary>
        private List<FadingAudioSource> audioFadeList = new List<FadingAudioSource>();

        /// <summary>
        /// Format pattern filled with a SoundClass name to give the prefs key for that class's last
        /// on/off state.
        /// </summary>
        public const string LAST_AUDIO_PREFS_KEY = "ps.audio.last.{0}";
       
        /// <summary>
        /// Persisted sfx flag, true when nothing has been saved; read in OnAwake and written by
        /// SetSfxEnabled.
        /// </summary>
        private bool lastSfxEnabled
        {
            get { return Prefs.Get(LAST_AUDIO_PREFS_KEY.Fmt(SoundClass.Sfx), true); }
            set { Prefs.Set(LAST_AUDIO_PREFS_KEY.Fmt(SoundClass.Sfx), value); }
        }

        private bool lastMusicEnabled
        {
            get { return Prefs.Get(LAST_AUDIO_PREFS_KEY.Fmt(SoundClass.Music), true); }
            set { Prefs.Set(LAST_AUDIO_PREFS_KEY.Fmt(SoundClass.Music), value); }
        }

        /// <summary>
        /// Loads resource folders and default volumes from project settings and restores the saved
        /// on/off flags before any play call checks them.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            this.gameResourceFolder = ProjectSettings.GetResourceFolder();
            this.commonResourceFolder = ProjectSettings.GetResourceFolder(common: true);

            this.DefaultSFXVolume = ProjectSettings.GetInstance().MusicSettings.DefaultSFXVolume;
            this.DefaultBackgroundVolume = ProjectSettings.GetInstance().MusicSettings.DefaultBackgroundVolume;

            this.musicEnabled = lastMusicEnabled;
            this.sfxEnabled = lastSfxEnabled;
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Both events lead to the same refresh, so settings are applied after a sync and after
            // the settings manager initializes.
            PersistentEventManager<GlobalEventManager>.AddListener<SyncCompleteEvent>(OnRefreshSettings);
            PersistentEventManager<GlobalEventManager>.AddListener<SettingsManagerInitializedEvent>(OnRefreshSettings);
        }

        public void OnRefreshSettings(SettingsManagerEvent e)
        {
            // Only events from the game client's user settings manager trigger a refresh; events
            // from any other manager are ignored.
            if (e.Manager != null && GameClient.Instance != null && e.Manager == GameClient.Instance.UserSettingsManager)
            {
                RefreshFromSettings();
            }
        }

        /// <summary>
        /// Pushes the stored user settings through the setters, which also write them back to user
        /// settings and prefs.
        /// </summary>
        public void RefreshFromSettings()
        {
            this.SetMusicEnabled(AudioUserSettings.IsMusicEnabled);
            this.SetSfxEnabled(AudioUserSettings.IsSfxEnabled);
        }

        /// <summary>
        /// When music is playing through the shouter it is muted there; otherwise a playing
        /// bgSource is faded over one second to the recorded background volume or to silence.
        /// </summary>
        public void SetMusicEnabled(bool value)
        {
            // Don't remember if music was muted
            if (value) this.musicEnabled = value;

            // The flag is raised before the fade and lowered only after it because PlayFade
            // refuses Music fades while music is disabled; in this order both the fade up and the
            // fade to 0 are accepted.
            if (Application.isPlaying && GameClient.Instance)
            {
                IShouter shouter = GameClient.Instance.Shouter;
                if (shouter != null && shouter.IsMusicPlaying())
                {
                    shouter.MuteMusic(!value);
                }
                else if (bgSource != null && bgSource.isPlaying)
                {
                    PlayFade(bgSource, initialVolume: bgSource.volume, targteVolume: value ? this.backgroundVolume : 0f, fadeTime: 1f, soundClass: SoundClass.Music);
                }
            }

            // Remember if music was muted
            if (!value) this.musicEnabled = value;

            // Saves the final state to user settings and to prefs so OnAwake restores it on the
            // next run.
            AudioUserSettings.IsMusicEnabled = this.musicEnabled;
            lastMusicEnabled = this.musicEnabled;
        }

        /// <summary>
        /// Enabling only records the flag; disabling also silences the sfx sources already attached
        /// to this object.
        /// </summary>
        public void SetSfxEnabled(bool value)
        {
            this.sfxEnabled = value;

            AudioUserSettings.IsSfxEnabled = this.sfxEnabled;
            lastSfxEnabled = this.sfxEnabled;

            if (value)
            {
                return;
            }

            // Sources left untouched while silencing are bgSource, the shouter's current music and
            // any source holding the intro theme clip.
            IShouter shouter = GameClient.Instance.Shouter;
            AudioSource bgMusic = shouter == null ? null : shouter.GetCurrentMusic();
            AudioSource[] audioSources = GetComponents<AudioSource>();

            foreach (AudioSource audioSource in audioSources)
            {
                if (audioSource == null)
                {
                    continue;
                }

                if (audioSource == bgSource || audioSource == bgMusic)
                {
                    continue;
                }

                if (audioSource.clip && audioSource.clip.name.Equals(INTRO_THEME))
                {
                    continue;
                }

                // Looping sources are kept but set to volume 0, while one-shot sources are
                // stopped.
                if (audioSource.loop)
                {
                    audioSource.volume = 0f;
                }
                else
                {
                    audioSource.Stop();
                }
            }
        }

        /// <summary>
        /// Chooses which flag PlayFade checks for a given sound class.
        /// </summary>
        public bool IsSoundClassEnabled(SoundClass soundClass)
        {
            return soundClass == SoundClass.Music ? IsMusicEnabled() : IsSfxEnabled();
        }

        public bool IsMusicEnabled()
        {
            return this.musicEnabled;
        }

        /// <summary>
        /// Returns false while Traveler.IsTraveling, so any sfx request made during travel is
        /// dropped.
        /// </summary>
        public bool IsSfxEnabled()
        {
            // Music is not affected by sfxEnabled (only sfx!)
            return this.sfxEnabled && !Traveler.IsTraveling;
        }

        /// <summary>
        /// Fades advance here, once per frame after Update code has started or changed them.
        /// </summary>
        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();
            UpdateAudioFading();
        }

        /// <summary>
        /// After a scene change, every attached source except bgSource that has no clip or is not
        /// playing is destroyed at once.
        /// </summary>
        protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
            base.OnTravelToSceneCompleted(prevScene, newScene);

            AudioSource[] sources = GetComponents<AudioSource>();

            foreach (AudioSource source in sources)
            {
                if (source != null && source != this.bgSource)
                {
                    if (source.clip == null || !source.isPlayingSafe())
                    {
                        source.Destroy(0f);
                    }
                }
            }
        }

        private void UpdateAudioFading()
        {
            // Walks backwards so RemoveAt doesn't shift entries that are still to be visited.
            for (int i = audioFadeList.Count - 1; i >= 0; i--)
            {
                FadingAudioSource fadingSource = audioFadeList[i];

                // A source that stopped playing is dropped without ProcessFade being called, and a
                // finished fade is dropped after its last volume step; in both cases the source is
                // destroyed if the fade asked for it.
                if (!fadingSource.Audio.isPlayingSafe() || fadingSource.ProcessFade())
                {
                    audioFadeList.RemoveAt(i);

                    if (fadingSource.DestroyOnFinish)
                    {
                        fadingSource.Audio.Destroy();
                    }
                }
            }
        }

        /// <summary>
        /// Cancels any fade on the source, leaving its volume where the last step put it, and
        /// returns true if a fade was removed; destroy removes the component with no delay even
        /// when no fade existed.
        /// </summary>
        public bool StopFade(AudioSource targetAudio, bool destroy = false)
        {
            bool result = false;
            result = audioFadeList.RemoveAll(source => source.Audio == targetAudio) > 0;

            if (destroy)
            {
                targetAudio.Destroy(0);
            }

            return result;
        }

        /// <summary>
        /// Starts a fade on an existing source and returns it, or null when the sound class is
        /// disabled or an exception is thrown. A source without a clip is returned but neither
        /// faded nor played.
        /// </summary>
        public AudioSource PlayFade(AudioSource targetAudio, float initialVolume = 0f, float targteVolume = 1f, float fadeTime = 1f, bool stopOnFinished = false, bool destroyOnFinished = false, SoundClass soundClass = SoundClass.Sfx)
        {
            if (!IsSoundClassEnabled(soundClass))
            {
                return null;
            }

            try
            {
                // Replaces any running fade on the same source so two ramps never compete for its
                // volume.
                this.StopFade(targetAudio);

                if (targetAudio.clip)
                {
                    // Setting the start volume now avoids a frame at the old volume before the
                    // first LateUpdate step.
                    targetAudio.volume = initialVolume;
                    FadingAudioSource audioSource = new FadingAudioSource(targetAudio, initialVolume, targteVolume, fadeTime, stopOnFinished, destroyOnFinished);
                    audioSource.Play();
                    audioFadeList.Add(audioSource);
                }

                return targetAudio;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Schedules work through WaitForAudioAndExec on the clip; when it runs and isPlayingSafe
        /// reports the source still playing, the source fades from its current volume to 0 over
        /// 0.25 s and by default is stopped and destroyed, and only then is onFadeStarted called.
        /// </summary>
        public void FadeOutTail(AudioSource targetAudio, float offset = 0.25f, System.Action onFadeStarted = null, bool stopOnFinished = true, bool destroyOnFinished = true)
        {
            if (!IsSfxEnabled())
            {
                return;
            }

            this.WaitForAudioAndExec(targetAudio.clip, () =>
            {
                if (targetAudio.isPlayingSafe())
                {
                    float fadeTime = 0.25f;
                    this.PlayFade(targetAudio, targetAudio.volume, 0f, fadeTime, stopOnFinished, destroyOnFinished, SoundClass.Sfx);

                    if(onFadeStarted != null)
                    {
                        onFadeStarted();
                    }
                }
            }, 0.25f);
        }

        /// <summary>
        /// Parse the sound key and returns [...]
        /// For example key -> Game/Audio/SomeAudio will return [ SomeAudio, false ]
        /// Key common/Audio/SomeAudio will return [ SomeAudio, true ]
        /// </summary>
        /// <param name="key">Sound key</param>
        public static Pair<string, bool> ParseSoundKey(string key)
        {
            // Example: "Game/Audio/Theme.ogg" gives [Theme, false]; the extension is stripped, and
            // the flag comes from a ContainsIgnoreCase test for Common/Audio anywhere in the key.
            return new Pair<string, bool>(System.IO.Path.GetFileNameWithoutExtension(key), key.ContainsIgnoreCase("Common/Audio"));
        }

        /// <summary>
        /// Starts or crossfades the looping background track and returns whether a source for it
        /// exists; nothing is faded when the same key is already playing at the same volume.
        /// </summary>
        public bool PlayBackgroundMusic(string musicKey, float volume = -1f)
        {
            CommonLogCategories.AudioManager.L().Invoke("PlayBackgroundMusic {0}".Fmt(musicKey));

            Pair<string, bool> soundKey = ParseSoundKey(musicKey);
            if (string.IsNullOrEmpty(soundKey.First))
            {
                CommonLogCategories.AudioManager.W().Invoke("Can not play a BG music with a null key!".Fmt());
                return false;
            }

            bool volumeChanged = false;

            // Zero or a negative volume, including the default -1, falls back to
            // DefaultBackgroundVolume, and the result is clamped to 0..1, so 1.5 becomes 1.
            float volumeProcessed = Mathf.Clamp01(volume > 0f ? volume : DefaultBackgroundVolume);
            float currentVolume = Mathf.Clamp01(this.backgroundVolume);

            volumeChanged = volumeProcessed != currentVolume;

            AudioSource lastAudioSource = null;
            AudioSource audioSource = this.bgSource;

            // A different key loads a fresh looping source and keeps the old one so it can be
            // faded out; if loading fails, audioSource is null and the stored state below is left
            // as it was.
            if (!soundKey.First.Equals(this.backgroundKey))
            {
                lastAudioSource = this.bgSource;

                audioSource = LoadSound(soundKey.First, soundKey.Second, loop: true);
                volumeChanged = true;
            }

            // A stopped source must be started even when the volume is unchanged.
            if (audioSource && !audioSource.isPlaying)
            {
                volumeChanged = true;
            }

            if (volumeChanged && audioSource && audioSource.clip)
            {
                if (IsMusicEnabled())
                {
                    // Example: old track at 0.5 and new target 0.8, so the new source rises from
                    // 0.5 to 0.8 over 1 s while the old one falls from 0.5 to 0 in 0.25 s, then is
                    // stopped and destroyed.
                    this.PlayFade(audioSource, initialVolume: currentVolume, targteVolume: volumeProcessed, fadeTime: 1f, soundClass: SoundClass.Music);

                    if (lastAudioSource)
                    {
                        if (lastAudioSource.clip)
                        {
                            this.PlayFade(lastAudioSource, initialVolume: currentVolume, targteVolume: 0f, fadeTime: 0.25f, stopOnFinished: true, destroyOnFinished: true, soundClass: SoundClass.Music);
                        }
                        else
                        {
                            // An old source without a clip has nothing to fade and is removed at
                            // once.
                            lastAudioSource.Destroy(0f);
                        }
                    }
                }
                else
                {
                    // With music disabled the new track still starts, at volume 0, so
                    // SetMusicEnabled(true) can later fade the playing bgSource up to the recorded
                    // backgroundVolume.
                    audioSource.volume = 0f;
                    audioSource.Play();

                    if (lastAudioSource)
                    {
                        this.StopFade(lastAudioSource, destroy: true);
                    }
                }

                // State is recorded only when something was started or faded, so backgroundKey and
                // bgSource keep describing the old track if the new one failed to load.
                backgroundVolume = volumeProcessed;
                backgroundKey = soundKey.First;
                bgSource = audioSource;
            }

            return audioSource != null;
        }

        /// <summary>
        /// Stops shouter music and fades bgSource to 0 over 0.25 s, stopping it but keeping both
        /// the component and backgroundKey, so replaying the same key restarts that source instead
        /// of loading a new one.
        /// </summary>
        public void StopBackgroundMusic()
        {
            if (Application.isPlaying && GameClient.Instance)
            {
                IShouter shouter = GameClient.Instance.Shouter;
                if (shouter!=null)
                {
                    shouter.EnableMusic(false);
                }
                if (bgSource && bgSource.isPlaying)
                {
                    PlayFade (bgSource, initialVolume: bgSource.volume, targteVolume: 0f, fadeTime: 0.25f, stopOnFinished: true, destroyOnFinished: false, soundClass: SoundClass.Music);
                    // Zeroing the recorded volume makes the next PlayBackgroundMusic fade in from
                    // silence.
                    backgroundVolume = 0f;
                }
            }
        }

        public bool IsBackgroundPlaying()
        {
            return bgSource != null && bgSource.isPlaying;
        }

        /// <summary>
        /// Loads a new AudioSource on every call and plays it; the source is returned even when the
        /// inner PlaySound declined to play it.
        /// </summary>
        public AudioSource PlaySound(string key, bool common = false, float volume = -1f, bool destroy = true)
        {
            if (!IsSfxEnabled() || string.IsNullOrEmpty(key))
            {
                return null;
            }
            
            AudioSource audioSource = LoadSound(key, common);
            if (audioSource)
            {
                PlaySound(audioSource, volume, destroy);
            }else
            {
                CommonLogCategories.AudioManager.W().Invoke("No AudioSource found for {0} (common:{1})".Fmt(key, common));
            }

            return audioSource;
        }

        /// <summary>
        /// Like PlaySound, but the new source fades in and can fade out at its end.
        /// </summary>
        public AudioSource PlaySoundFadeIn(string key, bool common = false, float volume = -1f, bool destroy = true, bool fadeOut = false)
        {
            if (!IsSfxEnabled() || string.IsNullOrEmpty(key))
            {
                return null;
            }

            AudioSource audioSource = LoadSound(key, common);
            if (audioSource)
            {
                PlaySoundFadeIn(audioSource, volume, destroy, fadeOut);
            }
            else
            {
                CommonLogCategories.AudioManager.W().Invoke("No AudioSource found for {0} (common:{1})".Fmt(key, common));
            }

            return audioSource;
        }

        /// <summary>
        /// Fades from 0 to the requested volume over 0.25 s, with -1 meaning the project's default
        /// sfx volume.
        /// </summary>
        public AudioSource PlaySoundFadeIn(AudioSource audioSource, float volume = -1f, bool destroy = true, bool fadeOut = false)
        {
            if (!IsSfxEnabled())
            {
                return null;
            }

            float deaultVolume = ProjectSettings.GetInstance().MusicSettings.DefaultSFXVolume;
            PlayFade(targetAudio: audioSource, initialVolume: 0f, targteVolume: volume != -1f ? volume : deaultVolume, fadeTime: 0.25f, soundClass: SoundClass.Sfx);

            // With fadeOut, FadeOutTail handles stopping and destroying; otherwise a non-looping
            // source is destroyed one second after its clip length.
            if (fadeOut)
            {
                FadeOutTail(targetAudio: audioSource, offset: 0.25f, onFadeStarted: null, stopOnFinished: true, destroyOnFinished: destroy);
            }else if (destroy && !audioSource.loop)
            {
                audioSource.Destroy(audioSource.clip.length + 1f);
            }

            return audioSource;
        }
        

        /// <summary>
        /// Restarts the source from the beginning at the given volume; -1 means the project default
        /// and 0 plays nothing. Example: a 2.5 s clip with destroy set is removed 3.5 s later,
        /// while looping sources are never scheduled for destruction.
        /// </summary>
        public AudioSource PlaySound(AudioSource audioSource, float volume = -1f, bool destroy = true)
        {
            if(!IsSfxEnabled() || volume == 0 || audioSource.IsNull() || audioSource.clip.IsNull())
            {
                return null;
            }

            float defaultVolume = ProjectSettings.GetInstance().MusicSettings.DefaultSFXVolume;
            audioSource.Stop();
            audioSource.volume = volume != -1f ? volume : defaultVolume;
            audioSource.Play();

            if (destroy)
            {
                if (!audioSource.loop)
                {
                    audioSource.Destroy(audioSource.clip.length + 1f);
                }
            }

            return audioSource;
        }

        /// <summary>
        /// Joins the chosen root folder, AUDIO_FOLDER and the key into one resource path.
        /// </summary>
        private string GetSoundPath(string key, bool common)
        {
            return Utils.CombinePaths(common ? commonResourceFolder : gameResourceFolder, AUDIO_FOLDER, key);
        }

        /// <summary>
        /// Each successful call adds a new AudioSource component to the manager's GameObject; the
        /// caller must remove it, which the PlaySound overloads do by timer.
        /// </summary>
        public AudioSource LoadSoundAbs(string absolutePath, bool loop = false)
        {
            if (string.IsNullOrEmpty(absolutePath))
            {
                return null;
            }

            AudioClip clip = Redirector.LoadResource<AudioClip>(absolutePath);

            if (clip.IsNull())
            {
                CommonLogCategories.AudioManager.L().Invoke("No sound found with resource path: {0}".Fmt(absolutePath));
                return null;
            }

            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.clip = clip;
            audioSource.loop = loop;
            return audioSource;
        }

        public AudioSource LoadSound(string key, bool common, bool loop = false)
        {
            return LoadSoundAbs(GetSoundPath(key, common), loop);
        }

        /// <summary>
        /// Wraps an already loaded clip in a new AudioSource component without going through a
        /// resource path.
        /// </summary>
        public AudioSource LoadSound(AudioClip clip, bool loop = false)
        {
            if (clip.IsNull())
            {
                return null;
            }

            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.clip = clip;
            audioSource.loop = loop;
            return audioSource;
        }

        /// <summary>
        /// Creates a new source for the clip and plays it; unlike the AudioSource overload, a
        /// non-looping one is destroyed exactly at clip length, with no extra second.
        /// </summary>
        public AudioSource PlaySound(AudioClip clip, float volume = -1f, bool loop = false, bool destroy = true)
        {
            if (!IsSfxEnabled() || volume == 0 || clip.IsNull())
            {
                return null;
            }

            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.clip = clip;
            audioSource.loop = loop;

            float defaultVolume = ProjectSettings.GetInstance().MusicSettings.DefaultSFXVolume;
            audioSource.Stop();
            audioSource.volume = volume != -1f ? volume : defaultVolume;
            audioSource.Play();

            if (destroy)
            {
                if (!audioSource.loop)
                {
                    audioSource.Destroy(audioSource.clip.length);
                }                
            }

            return audioSource;
        }

        /// <summary>
        /// Played from the common folder as sfx, so it is skipped while sfx is disabled or during
        /// travel; once playing, SetSfxEnabled(false) leaves it running.
        /// </summary>
        public void PlayIntroTheme()
        {
            PlaySound(INTRO_THEME, true);
        }
    }

    /// <summary>
    /// One step of a shout chain: Play sends the shout to the game's shouter and, when it ends,
    /// calls onFinished and then the next step passed in.
    /// </summary>
    public struct QueuedShout
    {
        public const float QUEUED_SHOUT_FADE_TIME = 0.125f;

        public readonly string Shout;
        public readonly int Index;
        public readonly float Timeout;
        public readonly bool AutoFadeOut;
        /// <summary>
        /// Filled by Play with the source the shouter returned; it is the only field that is not
        /// readonly.
        /// </summary>
        public AudioSource Audio;

        private readonly Action<QueuedShout, AudioSource> onPlayed;
        private readonly Action<QueuedShout> onFinished;

        /// <summary>
        /// Private, so instances come from the Create overloads; an Index below 0 selects the
        /// shouter's unindexed Shout.
        /// </summary>
        private QueuedShout(string shout, int index = -1, float timeout = -1f, bool autoFadeOut = false, Action<QueuedShout, AudioSource> onPlayed = null, Action<QueuedShout> onFinished = null)
        {
            this.Audio = null;

            this.Shout = shout;
            this.Index = index;
            this.Timeout = timeout;
            this.AutoFadeOut = autoFadeOut;

            this.onPlayed = onPlayed;
            this.onFinished = onFinished;
        }

        public void Play(Action nextShout)
        {
            if (GameClient.Instance != null && GameClient.Instance.Shouter != null)
            {
                // Lambdas in a struct method cannot capture this, so they capture this local copy;
                // the Audio assignment after the call updates the copy so the callbacks see the
                // returned source.
                QueuedShout queuedShout = this;

                this.Audio = this.Index < 0
                    ? GameClient.Instance.Shouter.Shout(this.Shout, () =>
                    {
                        queuedShout.NotifyFinished();

                        // The optional fade over QUEUED_SHOUT_FADE_TIME runs after onFinished and
                        // before the chain moves on; PlayFade's default Sfx class applies here, so
                        // no fade happens while sfx is disabled.
                        if (queuedShout.AutoFadeOut && queuedShout.Audio != null && queuedShout.Audio.isPlaying)
                        {
                            AudioManager.Instance.PlayFade(queuedShout.Audio, queuedShout.Audio.volume, 0f, QUEUED_SHOUT_FADE_TIME);
                        }

                        nextShout();

                    }, this.Timeout)
                    : GameClient.Instance.Shouter.Shout(this.Shout, this.Index, () =>
                    {
                        queuedShout.NotifyFinished();

                        if (queuedShout.AutoFadeOut && queuedShout.Audio != null && queuedShout.Audio.isPlaying)
                        {
                            AudioManager.Instance.PlayFade(queuedShout.Audio, queuedShout.Audio.volume, 0f, QUEUED_SHOUT_FADE_TIME);
                        }

                        nextShout();
                    }, this.Timeout);

                // The copy was made before Shout returned its source, so it has to be updated
                // here.
                queuedShout.Audio = this.Audio;
            }
            else
            {
                // Without a shouter the step counts as finished at once and the chain continues
                // immediately; onPlayed then fires afterwards with a null Audio.
                NotifyFinished();
                nextShout();
            }

            // Runs after Shout has returned, in both branches.
            NotifyPlayed();
        }

        /// <summary>
        /// Callback exceptions are logged and swallowed so a failing listener can't keep nextShout
        /// from being called.
        /// </summary>
        private void NotifyFinished()
        {
            try
            {
                if (this.onFinished != null)
                {
                    this.onFinished.Invoke(this);
                }
            }
            catch (Exception e)
            {
                CommonLogCategories.Traveler.F(e).Invoke("Failed to notify finished for QueuedShout '{0}' with error {1}".Fmt(this.Shout, e));
            }
        }

        private void NotifyPlayed()
        {
            try
            {
                if (this.onPlayed != null)
                {
                    this.onPlayed.Invoke(this, this.Audio);
                }
            }
            catch (Exception e)
            {
                CommonLogCategories.Traveler.F(e).Invoke("Failed to notify played for QueuedShout '{0}' with error {1}".Fmt(this.Shout, e));
            }
        }

        public static QueuedShout Create(string shout, int index = -1, float timeout = -1f, bool autoFadeOut = false, Action<QueuedShout, AudioSource> onPlayed = null, Action<QueuedShout> onFinished = null)
        {
            return new QueuedShout(shout, index, timeout, autoFadeOut, onPlayed, onFinished);
        }

        /// <summary>
        /// Uses the enum value's Name() as the shout key.
        /// </summary>
        public static QueuedShout Create(Enum shout, int index = -1, float timeout = -1f, bool autoFadeOut = false, Action<QueuedShout, AudioSource> onPlayed = null, Action<QueuedShout> onFinished = null)
        {
            return Create(shout.Name(), index, timeout, autoFadeOut, onPlayed, onFinished);
        }
    }
}
