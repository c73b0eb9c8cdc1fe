using System;
using System.Collections.Generic;
using System.Text;
using TaldaRio.Events;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// Base class for playing shouts (sound effects, loops and background music)
    /// from all registered ShouterBanks.
    /// </summary>
    public abstract class Shouter<T> : SingletonDefault<T>, IShouter where T : Shouter<T>
    {
        #region Abstract 

        public abstract List<string> GetKeys();

        #endregion

        #region Defaults

        /// <summary>
        /// The default volume for background music (if none is assigned in the Shout call) of type float.
        /// </summary>
        public float DefaultBackgroundVolume;

        #endregion

        #region Internal Vars

        /// <summary>
        /// List of all Registered Banks with this Shouter.
        /// </summary>
        [NonSerialized]
        private List<ShouterBank> shouterBanks = new List<ShouterBank>();

        /// <summary>
        /// A Look Up Table for all Shout IDs in all Banks.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, ShouterBank> bankLUT = new Dictionary<string, ShouterBank>();

        /// <summary>
        /// Cache for a list of all audio clips registered in all registered banks.
        /// </summary>
        [UnityEngine.HideInInspector]
        public List<UnityEngine.AudioClip> clipReferenceMap = new List<UnityEngine.AudioClip>();

        /// <summary>
        /// Contains all currently queued Shouts, which are waiting to be played one after another.
        /// </summary>
        private Queue<QueuedShout> shoutQueue = new Queue<QueuedShout>();
        private readonly Dictionary<string, Dictionary<int, bool>> uniqueShoutsPlaying = new Dictionary<string, System.Collections.Generic.Dictionary<int, bool>>();

        #endregion

        public UnityEngine.AudioSource bgSource;
        private float backgroundVolume;
        private bool musicEnabled = true;
        #region Access Properties

        public bool IsMusicEnabled
        {
            get { return AudioManager.Instance != null && AudioManager.Instance.IsMusicEnabled(); }
        }
        public bool IsSfxEnabled
        {
            get { return AudioManager.Instance != null && AudioManager.Instance.IsSfxEnabled(); }
        }

        #endregion
        #region Constructor / Init

        protected override void Initialize()
        {
            base.Initialize();
            // Bank setup runs after DefaultBackgroundVolume is read from ProjectSettings, so banks
            // can rely on it.
            DefaultBackgroundVolume = BaseSettings<ProjectSettings>.GetInstance().MusicSettings.DefaultBackgroundVolume;
            InitBanks();

            GlobalEventManager.AddListener<AppLifeCycleTravelCompletedEvent>(this.OnTravelToSceneCompleted);
            GlobalEventManager.AddListener<PlayShoutAnimEvent>(this.OnPlayShoutAnimEvent);
        }

        protected virtual void OnTravelToSceneCompleted(AppLifeCycleTravelCompletedEvent e)
        {
            // Loops do not survive a scene change; they fade out when travel completes.
            this.StopAllLoops();
        }

        protected virtual void OnPlayShoutAnimEvent(PlayShoutAnimEvent e)
        {
            this.Shout(e.Data);
        }

        public void DumpBanks()
        {
            // The dump is built only when the Shouter log category is enabled.
            if (PSLog.IsEnabled(CommonLogCategories.Shouter))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Shouter Dump");
                sb.AppendLine("Loaded Banks");
                foreach (var bank in this.shouterBanks)
                {
                    sb.AppendLineFormat(" - {0}", bank.ToString());
                }

                PSLog.L(CommonLogCategories.Shouter, true)(PSLog.Format("{0}", sb.ToString()));
            }
        }
        /// <summary>
        /// Init default Banks.
        /// </summary>
        protected virtual void InitBanks()
        {

        }

        #endregion
        #region Bank Handling

        /// <summary>
        /// Register multiple ShouterBanks to this instance.
        /// This will result in all Shout Clips etc. of the Banks 
        /// to be accessible.
        /// </summary>
        /// <param name="banks"></param>
        public virtual bool RegisterBanks(List<ShouterBank> banks)
        {
            foreach (ShouterBank bank in banks)
            {
                // This stops at the first failure. Banks earlier in the list stay registered, and
                // later ones are never tried.
                if (!this.RegisterBank(bank))
                {
                    // There was an Error. !
                    return false; // We can return false and might have an invalid state...
                }
            }
            // if no registration fails, we return true
            return true;
        }

        /// <summary>
        /// Register a ShouterBank to this instance.
        /// This will result in all Shout Clips etc. of the Bank 
        /// to be accessible.
        /// </summary>
        /// <param name="bank"></param>
        /// <returns>True if the registration succeeded, False otherwise.</returns>
        public virtual bool RegisterBank(ShouterBank bank)
        {
            // AddUnique keeps a bank from being registered twice. Registering the same bank again
            // returns false without calling Init a second time.
            if (this.shouterBanks.AddUnique(bank))
            {
                if (bank.Init(this))
                {
                    // Update Banks ( which means re-cache all Clips and Shout IDs )
                    this.UpdateBanks();
                    // Success
                    return true;
                }
                else
                {
                    // Error, go back...
                    this.UnregisterBank(bank);
                }
            }
            return false;
        }

        /// <summary>
        /// Unregister multiple ShouterBanks to this instance.
        /// This will result in all Shout Clips etc. of the Banks 
        /// to be inaccessible.
        /// </summary>
        /// <param name="banks"></param>
        /// <returns>True if all banks have been unregistered, False 
        /// if atleast one registration has failed!</returns>
        public virtual bool UnregisterBanks(List<ShouterBank> banks)
        {
            foreach (ShouterBank bank in banks)
            {
                // This stops at the first bank that was not registered. Banks before it are
                // already removed.
                if (!this.UnregisterBank(bank))
                {
                    // There was an Error. !
                    return false; // We can return false and might have an invalid state...
                }
            }

            // if no registration fails, we return true
            return true;
        }

        /// <summary>
        /// Unregister a ShouterBank to this instance.
        /// This will result in all Shout Clips etc. of the Bank 
        /// to be inaccessible.
        /// </summary>
        /// <param name="bank"></param>
        /// <returns>True if the registration succeeded, False otherwise.</returns>
        public virtual bool UnregisterBank(ShouterBank bank)
        {
            // Loops are stopped before Cleanup, while the bank's sources still exist. Remove
            // returns false for a bank that was never registered, so nothing is stopped in that
            // case.
            if (this.shouterBanks.Remove(bank))
            {
                // Stop all Loops from this Bank...
                StopLoopsFrom(bank);

                bank.Cleanup();
                this.UpdateBanks();
                // Success
                return true;
            }
            return false;
        }

        /// <summary>
        /// This will recache all shout ids ancht all clip ids in all banks.<br/>
        /// ( Clip ids and Shout ids are the possible ids of shouts )
        /// </summary>
        protected virtual void UpdateBanks()
        {
            // Both caches are rebuilt from scratch on every register or unregister, so they always
            // mirror the current bank list, and a removed bank leaves no stale keys behind.
            this.bankLUT.Clear();
            this.clipReferenceMap.Clear();

            for (int i = 0; i < this.shouterBanks.Count; i++)
            {
                ShouterBank bank = this.shouterBanks[i];
                var keys = bank.GetKeys();
                for (int j = 0; j < keys.Length; j++)
                {
                    // Only keys the bank can actually play are indexed. When two banks hold the
                    // same key, the bank registered later wins because it overwrites the earlier
                    // entry.
                    if (bank.HasShout(keys[j]))
                    {
                        this.bankLUT[keys[j]] = bank;
                        // This adds the bank's whole clip list once per matching key, so a bank
                        // with 3 playable keys and 5 clips adds 15 entries; clipReferenceMap can
                        // therefore hold duplicates.
                        this.clipReferenceMap.AddRange(bank.GetClips());
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Bank that contains the shout with the given key.
        /// Returns null if none of the banks have the shout with the given key!
        /// </summary>
        /// <param name="shout"></param>
        /// <returns></returns>
        public virtual ShouterBank GetShouterBank(string shout)
        {
            shout = shout.ToLowerInvariant();
            // Lookups use the lower-cased key, so a bank key is only found if bankLUT holds it in
            // lower case; an unknown key gives null rather than throwing, but a null shout throws
            // here.
            if (this.bankLUT.ContainsKey(shout))
            {
                return this.bankLUT[shout];
            }
            return null;
        }
        /// <summary>
        /// Do the Shouter know this Shout ?, if true, 
        /// it means - the Shout will be played if Shout(..) is called.
        /// </summary>
        /// <param name="shout"></param>
        /// <returns></returns>
        public virtual bool HasShout(string shout)
        {
            var bank = GetShouterBank(shout);
            return bank != null && bank.HasShout(shout);
        }
        public static bool HasShoutStatic(string shout)
        {
            return Instance.HasShout(shout);
        }
        #endregion

        #region Public Operations  

        public virtual bool IsMusicPlaying()
        {
            return this.bgSource != null && this.bgSource.isPlaying;
        }

        public virtual void MuteMusic(bool mute)
        {
            if (this.bgSource != null && this.bgSource.isPlaying)
            {
                // Unmuting fades back to the last requested level; this has no effect when nothing
                // is playing.
                AudioManager.Instance.PlayFade(this.bgSource, this.bgSource.volume, mute ? 0f : this.backgroundVolume, 1f, false, false, AudioManager.SoundClass.Music);
            }
        }

        public virtual void EnableMusic(bool enable)
        {
            this.musicEnabled = enable;
            // Zeroing backgroundVolume means the next ShoutMusic always counts as a volume change,
            // unless the requested volume is also 0.
            if (!enable && this.bgSource)
            {
                AudioManager.Instance.PlayFade(this.bgSource, this.bgSource.volume, 0f, 0.25f, true, false, AudioManager.SoundClass.Music);
                this.backgroundVolume = 0f;
            }
        }

        /// <summary>
        /// Changes the Background music.
        /// </summary>
        /// <param name="shout"></param>
        /// <param name="volume"></param>
        public virtual bool ShoutMusic(string shout, float volume = -1.0f)
        {
            // A disabled flag returns true, meaning "handled", so callers do not treat it as a
            // failure; no source is loaded in that case.
            if (!this.musicEnabled)
            {
                PSLog.L(CommonLogCategories.Shouter, true)(PSLog.Format("Can not play music {0} because music has been disabled!", shout));
                return true;
            }
            PSLog.L(CommonLogCategories.Shouter, true)(PSLog.Format("ShoutMusic {0}", shout));
            if (string.IsNullOrEmpty(shout))
            {
                PSLog.L(CommonLogCategories.Shouter, true)(PSLog.Format("Can not play a BG music with a null key!"));
                return false;
            }


            bool doChange = false;
            // calc final volume
            float finalVolume = UnityEngine.Mathf.Clamp01((volume <= 0.0f) ? DefaultBackgroundVolume : volume);
            float currentVolume = UnityEngine.Mathf.Clamp01(this.backgroundVolume);

            // check if we want to change the volume to the same value...
            doChange = (finalVolume != currentVolume);

            UnityEngine.AudioSource oldbgSource = this.bgSource;
            UnityEngine.AudioSource newbgSource = null;
            // This will Load the clip but will not Start playing...
            newbgSource = LoadShout(shout, true);
            if (newbgSource != null && newbgSource.clip)
            {
                // Check if there is no background music, or if we want to change the currently played background music...
                if (this.bgSource == null || this.bgSource.clip == null || (this.bgSource && !this.bgSource.clip.name.Equals(newbgSource.clip.name)))
                {
                    // we have to change it, no zero or different clip...
                    doChange = true;

                    oldbgSource = this.bgSource;
                }
            }

            if (doChange && newbgSource && newbgSource.clip)
            {
                // switch background musics
                if (IsMusicEnabled)
                {
                    // The new source fades in from the old volume while the old one fades out over
                    // 0.25s. If the fade cannot be started, the old source is destroyed at once so
                    // it is not left playing.
                    AudioManager.Instance.PlayFade(newbgSource, currentVolume, finalVolume, 1.0f, false, false, AudioManager.SoundClass.Music);
                    if (oldbgSource)
                    {
                        if (oldbgSource.clip)
                        {
                            if (!AudioManager.Instance.PlayFade(oldbgSource, currentVolume, 0f, 0.25f, true, true, AudioManager.SoundClass.Music))
                            {
                                Utils.Destroy(oldbgSource, 0f);
                            }
                        }
                        else
                        {
                            Utils.Destroy(oldbgSource, 0f);
                        }
                    }
                }
                else
                {
                    // just play it silently !
                    if (oldbgSource)
                    {
                        Utils.Destroy(oldbgSource, 0f);
                    }
                    newbgSource.volume = 0f;
                    newbgSource.Play();
                }

                // backgroundVolume keeps the requested level even when playing silently, which
                // MuteMusic(false) fades back to.
                this.backgroundVolume = finalVolume;
                this.bgSource = newbgSource;
            }
            else if (newbgSource && newbgSource.clip)
            {
                Utils.Destroy(newbgSource, 0f);
            }

            // return true if have any background music...
            return this.bgSource != null;
        }
        public virtual UnityEngine.AudioSource GetCurrentMusic()
        {
            return this.bgSource;
        }
        #endregion

        #region Shout Functions 

        public virtual UnityEngine.AudioSource Shout(string shout, Action onFinished = null, float timeOut = -1f, bool fadeInOut = false)
        {
            // Find the ShouterBank which contains the shout...
            ShouterBank bank = GetShouterBank(shout);
            // With sound effects off, or with no bank found, onFinished still runs at once, so
            // chained callers such as the queue and unique shouts never stall.
            if (bank != null && IsSfxEnabled)
            {
                return bank.Shout(shout, onFinished, timeOut, fadeInOut);
            }
            PSLog.L(CommonLogCategories.Shouter, true)(PSLog.Format("Failed to play {0}, no ShouterBank registered for it!", shout));
            if (onFinished != null)
                onFinished();

            return null;
        }
        public static UnityEngine.AudioSource ShoutStatic(string shout, Action onFinished = null, float timeOut = -1f, bool fadeInOut = false)
        {
            return Instance.Shout(shout, onFinished, timeOut, fadeInOut);
        }

        public virtual UnityEngine.AudioSource Shout(string shout, int index, Action onFinished = null, float timeOut = -1f, bool fadeInOut = false)
        {
            // Find the ShouterBank which contains the shout...
            ShouterBank bank = GetShouterBank(shout);
            if (bank != null && IsSfxEnabled)
            {
                return bank.Shout(shout, index, onFinished, timeOut, fadeInOut);
            }
            PSLog.L(CommonLogCategories.Shouter, true)(PSLog.Format("Failed to play {0}, no ShouterBank registered for it!", shout));
            if (onFinished != null)
                onFinished();
            return null;
        }
        public static UnityEngine.AudioSource ShoutStatic(string shout, int index, Action onFinished = null, float timeOut = -1f, bool fadeInOut = false)
        {
            return Instance.Shout(shout, index, onFinished, timeOut, fadeInOut);
        }

        #endregion

        #region Song Loop Bank

        [NonSerialized]
        readonly Dictionary<string, LoopSource> loopBank = new Dictionary<string, LoopSource>();

        public virtual bool IsLoopPlaying(string shout)
        {
            return this.loopBank.ContainsKey(shout);
        }

        public virtual UnityEngine.AudioSource ShoutLoop(string shout)
        {
            // Any running loop with the same key is faded out first, so one key never has two live
            // loop sources.
            this.StopShoutLoop(shout, false, 0.25f);
            // Find the ShouterBank which contains the shout...
            ShouterBank bank = GetShouterBank(shout);
            if (bank != null && IsSfxEnabled)
            {
                // The loop is recorded even when the bank returns a null source. IsLoopPlaying
                // then reports true until the loop is stopped.
                this.loopBank[shout] = new LoopSource(bank, bank.ShoutLoop(shout));
                return this.loopBank[shout].Audio;
            }
            PSLog.L(CommonLogCategories.Shouter, true)(PSLog.Format("Failed to play {0} as loop, no ShouterBank registered for it!", shout));
            return null;
        }
        public static UnityEngine.AudioSource ShoutLoopStatic(string shout)
        {
            return Instance.ShoutLoop(shout);
        }
        public virtual LoopSource GetActiveShoutLoop(string shout)
        {
            return this.loopBank.ContainsKey(shout) ? this.loopBank[shout] : null;
        }

        public virtual void StopAllLoops(bool fade = true)
        {
            // Without an AudioManager nothing is stopped and loopBank is kept.
            if (AudioManager.Instance != null)
            {
                foreach (var item in this.loopBank)
                {
                    UnityEngine.AudioSource source = item.Value.Audio != null ? item.Value.Audio : null;
                    if (source != null)
                    {
                        if (fade)
                        {
                            // If the fade cannot start, the source is stopped and destroyed
                            // straight away rather than left looping.
                            if (!AudioManager.Instance.PlayFade(source, source.volume, 0f, 0.25f, true, true, AudioManager.SoundClass.Sfx))
                            {
                                source.Stop();
                                Utils.Destroy(source, 0f);
                            }
                        }
                        else
                        {
                            source.Stop();
                            Utils.Destroy(source, 0f);
                        }
                    }
                }
                this.loopBank.Clear();
            }
        }

        public virtual void StopLoopsFrom(ShouterBank bank)
        {
            List<string> toRemove = new List<string>();
            foreach (var item in this.loopBank)
            {
                // Loops with no owner are stopped together with the given bank's loops, so
                // unregistering any bank also clears ownerless loops.
                if (item.Value.Owner == null || item.Value.Owner.Equals(bank))
                {
                    toRemove.Add(item.Key);
                }
            }
            // Keys are collected first and removed in a second pass because StopShoutLoop removes
            // from loopBank, and changing the dictionary while enumerating it would throw.
            foreach (var item in toRemove)
            {
                StopShoutLoop(item, true, 0.25f);
            }
        }
        public static void StopLoopsFromSatic(ShouterBank bank)
        {
            Instance.StopLoopsFrom(bank);
        }
        public virtual void StopShoutLoop(string shout, bool fade = true, float fateTime = 0.25f)
        {
            // Entries are removed only when AudioManager exists; otherwise the loop entry stays.
            if (this.loopBank.ContainsKey(shout) && AudioManager.Instance != null)
            {
                // Destroy current loop if any.
                if (this.loopBank[shout].Audio != null)
                {
                    UnityEngine.AudioSource source = this.loopBank[shout].Audio;
                    if (source != null)
                    {
                        if (fade && fateTime > 0f)
                        {
                            // Turning looping off stops the clip from restarting while it fades.
                            source.loop = false;
                            if (!AudioManager.Instance.PlayFade(source, source.volume, 0f, fateTime, true, true, AudioManager.SoundClass.Sfx))
                            {
                                source.Stop();
                                Utils.Destroy(source, 0f);
                            }
                        }
                        else
                        {
                            source.Stop();
                            Utils.Destroy(source, 0f);
                        }
                    }
                }
                this.loopBank.Remove(shout);
            }
        }

        public static void StopShoutLoopStatic(string shout, bool fade = true, float fateTime = 0.25f)
        {
            Instance.StopShoutLoop(shout, fade, fateTime);
        }
        public virtual void ClearShoutLoop(string shout)
        {
            if (this.loopBank.ContainsKey(shout))
            {
                // Destroy current loop if any.
                if (this.loopBank[shout].Audio != null)
                {
                    UnityEngine.AudioSource source = this.loopBank[shout].Audio != null ? this.loopBank[shout].Audio : null;
                    if (source != null)
                    {
                        // Stops from looping, but lets the clip play completely...
                        source.loop = false;
                        // The delay is the clip's remaining time, so the source is destroyed when
                        // the current pass ends. For example, a 10s clip at time 7.5 is destroyed
                        // after 2.5s.
                        Utils.Destroy(source, source.clip.length - source.time);
                    }

                }
                this.loopBank.Remove(shout);
            }
        }

        public static void ClearShoutLoopStatic(string shout)
        {
            Instance.ClearShoutLoop(shout);
        }
        public virtual UnityEngine.AudioSource LoadShout(string shout, bool loop)
        {
            // Find the ShouterBank which contains the shout...
            ShouterBank bank = GetShouterBank(shout);
            if (bank != null)
            {
                return bank.LoadShout(shout, loop);
            }
            PSLog.L(CommonLogCategories.Shouter, true)(PSLog.Format("Failed to play {0}, no ShouterBank registered for it!", shout));
            return null;
        }
        public static UnityEngine.AudioSource LoadShoutStatic(string shout, bool loop)
        {
            return Instance.LoadShout(shout, loop);
        }
        #endregion;
        #region Shout Queue 

        /// <summary>
        /// Process the next Element in the Queue. 
        /// This will call the Shout Method using the next Element.
        /// </summary>
        void ProcessShoutQueue()
        {
            // The head item stays in the queue while it plays and is dequeued only in its
            // completion callback, so Count stays at 1 or more during playback.
            if (shoutQueue.Count > 0)
            {
                this.shoutQueue.Peek().Play(() =>
                {
                    this.shoutQueue.Dequeue();
                    this.ProcessShoutQueue();
                });
            }
        }
        /// <summary>
        /// Add the given Shout to the Queue.
        /// </summary>
        /// <param name="queuedShout"></param>
        public virtual void QueueShout(QueuedShout queuedShout)
        {
            shoutQueue.Enqueue(queuedShout);
            // A count of 1 means nothing was playing, so this starts the chain; later items wait
            // for the callback to dequeue. This relies on Play always calling its callback.
            if (shoutQueue.Count == 1)
            {
                ProcessShoutQueue();
            }
        }

        /// <summary>
        /// Add a Shout to the Queue. After the current 
        /// Shout has been played, the Shout will be played.
        /// </summary>
        /// <param name="shout">The Name of the Shout Sample (Key) to play.</param>
        /// <param name="index">Index of the Shout (if the Sample contains multiple counter parts...).</param>
        /// <param name="timeout">The timeout where playback is stopped by PSLibShouter</param>
        /// <param name="autoFadeOut">Wether to fade out the Audio clip using the given Timeout.</param>        
        /// <param name="onPlayed">Callback which is called as soon as the audio clip played. Can return null!</param>        
        /// <param name="onFinished">Callback which is called after the clip has finished playing.</param>
        public virtual void QueueShout(string shout, int index = -1, float timeout = -1f, bool autoFadeOut = false,
            Action<QueuedShout, UnityEngine.AudioSource> onPlayed = null, Action<QueuedShout> onFinished = null)
        {
            QueueShout(QueuedShout.Create(shout, index, timeout, autoFadeOut, onPlayed, onFinished));
        }

        /// <summary>
        /// Add a Shout to the Queue. After the current 
        /// Shout has been played, the Shout will be played.
        /// </summary>
        /// <param name="shout">The Name of the Shout Sample (Key) to play.</param>
        /// <param name="index">Index of the Shout (if the Sample contains multiple counter parts...).</param>
        /// <param name="timeout">The timeout where playback is stopped by PSLibShouter</param>
        /// <param name="autoFadeOut">Wether to fade out the Audio clip using the given Timeout.</param>        
        /// <param name="onPlayed">Callback which is called as soon as the audio clip played. Can return null!</param>        
        /// <param name="onFinished">Callback which is called after the clip has finished playing.</param>
        public virtual void QueueShout(Enum shout, int index = -1, float timeout = -1f, bool autoFadeOut = false,
            Action<QueuedShout, UnityEngine.AudioSource> onPlayed = null, Action<QueuedShout> onFinished = null)
        {
            QueueShout(shout.Name(true, true), index, timeout, autoFadeOut, onPlayed, onFinished);
        }

        #endregion

        #region Unique Shouts.

        bool IsUniqueShoutPlaying(string key, int index)
        {
            bool playing = false;
            // This new dictionary is overwritten by TryGetValue; a missing key simply returns
            // false.
            Dictionary<int, bool> subDictionary = new Dictionary<int, bool>();
            if (uniqueShoutsPlaying.TryGetValue(key, out subDictionary))
            {
                subDictionary.TryGetValue(index, out playing);
            }

            return playing;
        }

        void SetUniqueShoutPlaying(string key, int index, bool value)
        {
            Dictionary<int, bool> subDictionary = null;
            if (!uniqueShoutsPlaying.TryGetValue(key, out subDictionary))
            {
                subDictionary = new Dictionary<int, bool>();
                uniqueShoutsPlaying.Add(key, subDictionary);
            }

            // Entries are set to false rather than removed, so the dictionary only grows with each
            // key and index used.
            subDictionary[index] = value;
        }

        public virtual UnityEngine.AudioSource ShoutUnique(Enum key, int index)
        {
            return ShoutUnique(key.Name(true, true), index);
        }

        public virtual UnityEngine.AudioSource ShoutUnique(string key, int index)
        {
            if (!IsUniqueShoutPlaying(key, index))
            {
                // The flag is set before Shout because Shout can call onFinished synchronously on
                // failure, which clears it again.
                SetUniqueShoutPlaying(key, index, true);
                return Shout(key, index, () =>
                {
                    SetUniqueShoutPlaying(key, index, false);
                });
            }
            return null;
        }
        #endregion;
        #region Enum versions

        /// <summary>
        /// Play a built in shout with the given Shout.
        /// </summary>
        /// <param name="shout"></param>
        /// <param name="onFinished">When set, after the shout has been played, this will be called!</param>
        /// <param name="timeOut">If set to > 0f then the clip will only play for the given milliseconds!</param>
        /// <param name="fadeInOut">If true, the Shout will fade in and fade out at the start / end.<br/>
        /// Note: If you set this to true, you can not specify an endTime. 
        /// The length will be used as the Timeout at which the playback will be stopped.</param>
        /// <returns>The AudioSource from the AudioManager or null if the playback failed / was ignored.</returns>
        public virtual UnityEngine.AudioSource Shout(Enum shout, Action onFinished = null, float timeOut = -1f, bool fadeInOut = false)
        {
            return Shout(shout.Name(true, true), onFinished, timeOut, fadeInOut);
        }

        /// <summary>
        /// Play a built in shout with the given Shout.
        /// </summary>
        /// <param name="shout"></param>
        /// <param name="index">Index of the clip which should be played. <br/>
        /// This only applies if the underlying clip is a clip array or a sound library!.</param>
        /// <param name="onFinished">When set, after the shout has been played, this will be called!</param>
        /// <param name="timeOut">If set to > 0f then the clip will only play for the given milliseconds!</param>
        /// <param name="fadeInOut">If true, the Shout will fade in and fade out at the start / end.<br/>
        /// Note: If you set this to true, you can not specify an endTime. 
        /// The length will be used as the Timeout at which the playback will be stopped.</param>
        /// <returns>The AudioSource from the AudioManager or null if the playback failed / was ignored.</returns>
        public virtual UnityEngine.AudioSource Shout(Enum shout, int index, Action onFinished = null, float timeOut = -1f, bool fadeInOut = false)
        {
            return Shout(shout.Name(true, true), index, onFinished, timeOut, fadeInOut);
        }

        public virtual LoopSource GetActiveShoutLoop(Enum shout)
        {
            return GetActiveShoutLoop(shout.Name(true, true));
        }
        public virtual UnityEngine.AudioSource ShoutLoop(Enum shout)
        {
            return ShoutLoop(shout.Name(true, true));
        }
        public virtual void StopShoutLoop(Enum shout, bool fade = true, float fateTime = 0.25f)
        {
            StopShoutLoop(shout.Name(true, true), fade, fateTime);
        }
        public virtual void ClearShoutLoop(Enum shout)
        {
            ClearShoutLoop(shout.Name(true, true));
        }
        public virtual bool IsLoopPlaying(Enum shout)
        {
            return IsLoopPlaying(shout.Name(true, true));
        }
        public virtual bool ShoutMusic(Enum shout, float volume = -1.0f)
        {
            return ShoutMusic(shout.Name(true, true), volume);
        }
        public virtual UnityEngine.AudioSource LoadShout(Enum shout, bool loop)
        {
            return LoadShout(shout.Name(true, true), loop);
        }

        #endregion;

    }
    #region Bank Base

    /// <summary>
    /// A Bank Bundle is a unity Bundle which will keep track of 
    /// all banks which are created from the bundle.<br/>
    /// The banks are serialized in the Bundle and will later sync'ed when ShouterBanks.<br/>
    /// are Loaded from a Bundle.
    /// </summary>
    public abstract class ShouterBankBundle : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Descriptor of the Bundle.
        /// </summary>
        [UnityEngine.SerializeField]
        public BundleDescriptor Bundle;
        /// <summary>
        /// Owner of this Bundle.
        /// </summary>
        [NonSerialized]
        public IShouterBankFromBundle Owner;

        /// <summary>
        /// Serialized Json of the Bank.
        /// </summary>
        [UnityEngine.SerializeField]
        string shouterBankJson;
        /// <summary>
        /// Serialized JSON of the Flags.
        /// </summary>
        [UnityEngine.SerializeField]
        string flagsJson;

        /// <summary>
        /// Return the keys to be processed.
        /// </summary>
        /// <returns></returns>
        protected abstract string[] GetBankKeys();

        /// <summary>
        /// Keys => Assetnames.
        /// </summary>
        [NonSerialized]
        public Dictionary<string, string> ShouterBank = new Dictionary<string, string>();
        /// <summary>
        /// Keys => Flags.
        /// </summary>
        [NonSerialized]
        public Dictionary<string, bool> Flags = new Dictionary<string, bool>();

        /// <summary>
        /// Returns all keys stored in the Bank
        /// </summary>
        /// <returns></returns>
        public string[] GetKeys()
        {
            // supported keys..
            List<string> keys = new List<string>();
            keys.AddRange(typeof(CommonShouterKeys).EnumNames(true, true));
            keys.AddRange(typeof(CommonSFXKeys).EnumNames(true, true));
            keys.AddRange(typeof(ProgressSFXKeys).EnumNames(true, true));
            keys.AddRange(this.GetBankKeys());
            // Keys are returned lower-cased to match the lower-case lookup in
            // Shouter.GetShouterBank.
            return keys.ToArray().ToLower();
        }

        /// <summary>
        /// Returns the ref string of the associated asset clips. 
        /// format: BundleName/AssetNameWithExtension
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string[] GetBank(string key)
        {
            // Asset references are stored as one ';'-separated string; empty parts are dropped,
            // and an unknown key gives an empty array.
            return (this.ShouterBank.ContainsKey(key))
                                ? this.ShouterBank[key].Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries)
                                : new string[0];
        }

        private void OnDestroy()
        {
            // Destroying the bundle component notifies its owner the same way an explicit
            // Unregister call does.
            if (this.Owner != null)
                this.Owner.OnBundleDestroyed();
        }

        public void Unregister()
        {
            if (this.Owner != null)
                this.Owner.OnBundleDestroyed();
        }

        /// <summary>
        /// Load the bank from the Json Stored in the Bundle during Build time!
        /// </summary>
        public void DeserializeBank()
        {
            // Fill Bank...
            {
                this.ShouterBank.Clear();
                // A missing or invalid JSON string leaves the bank empty rather than throwing,
                // because the cast to a dictionary yields null.
                var d = FacebookSDK.MiniJSON.Json.Deserialize(this.shouterBankJson) as Dictionary<string, object>;
                if (d != null)
                {
                    foreach (var item in d)
                    {
                        this.ShouterBank[item.Key] = item.Value as string;
                    }
                }
            }
            // Fill Flag Bank...
            {
                this.Flags.Clear();
                var d = FacebookSDK.MiniJSON.Json.Deserialize(this.flagsJson) as Dictionary<string, object>;
                if (d != null)
                {
                    foreach (var item in d)
                    {
                        // Convert.ToBoolean throws on values it cannot convert, such as
                        // non-boolean strings.
                        this.Flags[item.Key] = System.Convert.ToBoolean(item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Serialize the Bank into Json.!
        /// </summary>
        public void SerializeBank()
        {
            // This writes the Unity-serialized fields that DeserializeBank reads back; the
            // dictionaries themselves are NonSerialized.
            this.shouterBankJson = FacebookSDK.MiniJSON.Json.Serialize(this.ShouterBank);
            this.flagsJson = FacebookSDK.MiniJSON.Json.Serialize(this.Flags);
        }
    }

    /// <summary>
    /// Common Bank ( references all audio files inside the resources folder!)
    /// </summary>
    public abstract class CommonShouterBankFromResources : ShouterBankFromResources
    {

    }
    #endregion;
    #region Bank From Bundle

    /// <summary>
    /// Shouter Bank which derives banks from bundles!
    /// </summary>
    public class CommonShouterBankFromBundle : ShouterBankFromBundle<CommonShouterBankFromBundle>
    {
        public CommonShouterBankFromBundle(ShouterBankBundle bundle) : base(bundle) { }
    }
    #endregion;
    #region Banks

    /// <summary>
    /// The Bank for all Shouts, where the audio resources are 
    /// located inside the resource folder.
    /// </summary>
    public class CommonShouterBank : CommonShouterBankFromResources
    {
        #region Init

        /// <summary>
        /// Init the bank with the common interface sounds
        /// (button click, coins, credits and points added).
        /// </summary>
        protected override bool InitBank()
        {
            bool res = base.InitBank();
            if (res)
            {
                // Init from Resource...
                this.AddToBank(CommonShouterKeys.ButtonClick, this.Ls("btn-click"));
                this.AddToBank(CommonShouterKeys.CoinsAdded, this.Ls("coinsAdded"));
                this.AddToBank(CommonShouterKeys.CreditsAdded, this.Ls("creditsAdded"));
                this.AddToBank(CommonShouterKeys.ExpAdded, this.Ls("pointsAdded"));
            }
            return res;
        }

        #endregion

        protected override bool IsGameBank()
        {
            return false;
        }
    }
    /// <summary>
    /// A named Bank for backgroundmusic etc.
    /// </summary>
    public class GameShouterBank : CommonShouterBankFromResources
    {
        #region Init

        /// <summary>
        /// Init the bank with the background music.
        /// </summary>
        protected override bool InitBank()
        {
            bool res = base.InitBank();
            if (res)
            {
                // Init from Resource...
                base.InitBank();

                this.AddToBank(CommonShouterKeys.BackgroundMusic, this.Ls("background"));
                this.AddToBank(CommonShouterKeys.BackgroundMusicGame, this.Ls("background-game"));
                this.AddToBank(CommonShouterKeys.BackgroundDoubleOrNothing, this.Ls("musicWheel"));
            }
            return res;
        }
        #endregion

        protected override bool IsGameBank()
        {
            return true;
        }
    }
    #endregion

    #region Common Shouter

    public class CommonShouter<T> : Shouter<T> where T: CommonShouter<T>
    {
        #region Init

        /// <summary>
        /// Init default Banks.
        /// </summary>
        protected override void InitBanks()
        {
            base.InitBanks();
            // Register Banks.
            this.RegisterBank(new CommonShouterBank());
            this.RegisterBank(new GameShouterBank());
        }

        /// <summary>
        /// Gets all supported Keys
        /// from the shouter.
        /// </summary>
        /// <returns></returns>
        public override List<string> GetKeys()
        {
            List<string> names = new List<string>();
            names.AddRange(typeof(CommonShouterKeys).EnumNames(true, true));
            names.AddRange(typeof(CommonSFXKeys).EnumNames(true, true));
            names.AddRange(typeof(ProgressSFXKeys).EnumNames(true, true));
            return names;
        }
        #endregion;
    }
    #endregion;

    #region Common SFX Helper

    public static class CommonSFX
    {
        // Quiz ------------------------

        /// <summary>
        /// Play a quiz success sound.
        /// </summary>
        public static void PlayQuizSuccess()
        {
            GameClient.Instance.Shouter.Shout(CommonShouterKeys.QuizSuccess);
        }

        /// <summary>
        /// Play a quiz failed sound.
        /// </summary>
        public static void PlayQuizFailure()
        {
            GameClient.Instance.Shouter.Shout(CommonShouterKeys.QuizFailure);
        }
    }
    #endregion;


    /// <summary>
    /// A custom class which makes C# assemblies happy.
    /// </summary>
    [System.Serializable]
    public class ShouterKey
    {
        /// <summary>
        /// The key used to store the variable!
        /// </summary>
        [UnityEngine.HideInInspector]
        public string Key;

    }
}
