/*
 * Downloads remote files, mostly textures, through priority queues and caches them in memory and
 * on disk under the persistent data path. Download checks a JSON cache descriptor and the disk
 * cache first. It then answers from the in-memory LRU cache, from a file read on the job queue, or
 * by queuing a DownloadRequest that is keyed by URL, merges duplicate callbacks and retries with
 * backoff. Finished texture downloads are written to disk as a job and recorded in the descriptor
 * back on the main thread. Descriptor saves and file deletions are batched: callers schedule a
 * flush and HandleUpdate performs it when its timer runs out. Initialize, run on each scene travel
 * event, loads the descriptor, creates the per-type folders and prunes entries that no longer
 * validate.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using static TaldaRio.UI.UITypes;
using TaldaRio.Profiling;
using TaldaRio.Extensions;
using Events=TaldaRio.Events;
using TaldaRio.Jobs;
using TaldaRio.Settings;

namespace TaldaRio
{
    /// <summary>
    /// Acts as an update handler so HandleUpdate can drive the delayed flush; CanUpdate limits that
    /// to the times the component is active and enabled.
    /// </summary>
    public class DownloadController : MonoBehaviour, IUpdateHandler
    {
        /// <summary>
        /// Bit flags that combine priority, retry count, timeout length and a texture bit;
        /// IsFileType tests that all bits of a mask are present. Priority and retry are chosen by
        /// the first matching bit in the checks below. A type with no priority bit runs at normal
        /// priority, and a type with no retry bit is not retried.
        /// </summary>
        [Flags]
        public enum FileType
        {
            PriorityLow = 0x00000002,
            PriorityHigh = 0x00000004,
            PriorityVeryHigh = 0x00000008,

            RetryOnce = 0x00000010,
            RetryTwice = 0x00000020,
            RetryAlways = 0x00000040,

            TimeOutShort = 0x00000080,
            TimeOutLong = 0x00000100,

            /// <summary>
            /// texture is 0x200 + 0x40 = 0x240, so it carries the RetryAlways bit, and the texture
            /// checks in TransformData and DownloadFile need both bits. textureHigh (0x204) alone
            /// fails IsFileType(..., texture) because 0x204 &amp; 0x240 = 0x200, which is why
            /// DownloadImage ORs texture into the type it passes on.
            /// </summary>
            texture = 0x00000200 + 0x00000040,
            textureLow = 0x00000200 + 0x00000002,
            textureHigh = 0x00000200 + 0x00000004,
            textureVeryHigh = 0x00000200 + 0x00000008,

            /// <summary>
            /// Same value as textureLow (0x202): low priority and no retry bit.
            /// </summary>
            textureAvatar = 0x00000200 + 0x00000002
        }

        /// <summary>
        /// Cache policy flags. None is bit 0 rather than zero, so HasFlags(x, None) holds only when
        /// that bit is set. The policy bits are tested in the order ExpireTime,
        /// ApplicationLifeTime, SceneLifeTime, Version, so the first one set decides; InMemory adds
        /// an LRU memory copy on top of the disk copy.
        /// </summary>
        [Flags]
        public enum CacheType
        {
            None = 1 << 0,
            ApplicationLifeTime = 1 << 1,                                       // Use while the app is running, App must be restarted for invalidation.
            SceneLifeTime = 1 << 2,                                             // Use while the scene remains the same. Changing scenes will cause invalidation.
            ExpireTime = 1 << 3,                                        // The precise time at which cached data will be considered expired. (cacheValue data is seconds from runtime until expired)
            Version = 1 << 4,                                       // Use while the product version remains the same.Updating the version will cause invalidation.
            InMemory = 1 << 5,

            ApplicationLifeTimeMem = ApplicationLifeTime | InMemory,
            SceneLifeTimeMem = SceneLifeTime | InMemory,
            ExpireTimeMem = ExpireTime | InMemory,
            VersionMem = Version | InMemory,
        };

        /// <summary>
        /// Where Download decided a file comes from; FromRemote stays the default until the disk
        /// check succeeds.
        /// </summary>
        public enum LoadType
        {
            FromMem,
            FromDisk,
            FromRemote
        }
        /// <summary>
        /// Saved as "version" in cache.json; a descriptor saved with another value is discarded on
        /// load, and Initialize then purges the unlisted disk files. It is also appended as a query
        /// argument to CDN image URLs.
        /// </summary>
        public static readonly int CacheVersion = 4;

        /// <summary>
        /// Job that writes downloaded bytes to a cache file and then hands the completion back to
        /// the main thread.
        /// </summary>
        private class AsyncWriteToDiskTask : IAsyncJob
        {
            private readonly string fileName;
            private readonly byte[] bytes;
            private readonly Action onFinished;

            public AsyncWriteToDiskTask(string fileName, byte[] bytes, Action onFinished)
            {
                this.fileName = fileName;
                this.onFinished = onFinished;
                this.bytes = bytes;
            }

            /// <summary>
            /// The finally queues onFinished on the main thread even when the write throws, so the
            /// descriptor update and the caller's callback still run; the exception itself still
            /// leaves Run.
            /// </summary>
            public void Run()
            {
                try
                {
                    Utils.WriteToFile(fileName, bytes);
                }
                finally
                {
                    TaskRunner.QueueOnMainThread(onFinished);
                }
            }
        }

        /// <summary>
        /// One pending or in-flight remote fetch. Its callbacks form a multicast chain, so
        /// duplicate requests for the same URL share one download, and its Backoff tracks attempts
        /// across retries of this same object.
        /// </summary>
        private class DownloadRequest
        {
            /// <summary>
            /// Private delegate type that the public Action callbacks are adapted to through
            /// Invoke; this lets AddOnComplete(DownloadRequest) append another request's whole
            /// chain.
            /// </summary>
            private delegate void OnCompletehandler(bool success, object data);

            public readonly string Url;
            public readonly FileType Type;
            public readonly CacheType Cache;
            public readonly string CacheValue;

            private OnCompletehandler OnCompleted;

            private readonly DownloadController manager;

            /// <summary>
            /// Timeout handed to HTTPClient.Get: 2 by default, 1 with TimeOutShort, 15 with
            /// TimeOutLong; TimeOutShort wins if both bits are set.
            /// </summary>
            private float timeOut;
            /// <summary>
            /// SHA1 of the URL, the same key Download uses for the memory cache and for the disk
            /// file name.
            /// </summary>
            private string baseName;
            public Backoff backoff;

            public object ResultData;
            
            /// <summary>
            /// Wraps the caller's callback as the first entry of the chain and derives the timeout
            /// from the type's timeout bits.
            /// </summary>
            public DownloadRequest(DownloadController manager, string url, FileType fileType, CacheType cacheType, string cacheValue, Action<bool, object> OnCompleted)
            {
                this.manager = manager;
                this.Url = url;
                this.baseName = CipherExt.GenerateSHA1(this.Url);
                this.Type = fileType;
                this.Cache = cacheType;
                this.CacheValue = cacheValue;
                this.OnCompleted = null;
                this.OnCompleted += OnCompleted.Invoke;
                this.ResultData = null;

                this.timeOut = 2;
                if (DownloadController.IsFileType(fileType, FileType.TimeOutShort))
                {
                    this.timeOut = 1;
                }
                else if (DownloadController.IsFileType(fileType, FileType.TimeOutLong))
                {
                    this.timeOut = 15;
                }

                // This backoff sets the wait before every attempt, the first one included, since
                // run always goes through WaitForBackoff.
                this.backoff = new Backoff(1, 10);
            }

            //Only works if all request are shared cacheType, cacheValue, and timeOut is the same
            public void AddOnComplete(Action<bool, object> OnCompleted)
            {
                this.OnCompleted += OnCompleted.Invoke;
            }
            /// <summary>
            /// Appends the other request's entire chain, so every callback merged into it earlier
            /// is carried over too.
            /// </summary>
            public void AddOnComplete(DownloadRequest other)
            {
                this.OnCompleted += other.OnCompleted.Invoke;
            }

            /// <summary>
            /// Invokes every chained callback in order with the result. If one throws, the rest of
            /// the chain is skipped and the exception is logged instead of escaping into
            /// onFinished.
            /// </summary>
            public void DoComplete(bool success, object data)
            {
                try
                {
                    if (this.OnCompleted != null)
                    {
                        var delegates = this.OnCompleted.GetInvocationList();
                        this.OnCompleted.DynamicInvoke(success, data);
                    }
                }
                catch (Exception ex)
                {
                    PSLog.F(CommonLogCategories.DownloadController, true, ex).Invoke(PSLog.Format("Failed to complete DownloadRequest"));
                }
            }

            /// <summary>
            /// A retry needs a response code outside the list in IsNotRetriableError and an attempt
            /// count below the limit of the first retry bit found: 1 for RetryOnce, 2 for
            /// RetryTwice, 10 for RetryAlways, none otherwise. Plain texture carries RetryAlways,
            /// so a 404 or 503 response is retried while GetAttemps is below 10, but a 403 fails at
            /// once.
            /// </summary>
            public bool canRetry(HTTPClient.ResponseData response)
            {
                if (IsNotRetriableError(response.ResponseCode))
                {
                    return false;
                }

                if (DownloadController.IsFileType(Type, FileType.RetryOnce))
                {
                    return this.backoff.GetAttemps() < 1;
                }
                else if (DownloadController.IsFileType(Type, FileType.RetryTwice))
                {
                    return this.backoff.GetAttemps() < 2;
                }
                else if (DownloadController.IsFileType(Type, FileType.RetryAlways))
                {
                    return this.backoff.GetAttemps() < 10;
                }
                return false;
            }

            /// <summary>
            /// Client and server codes treated as permanent. Codes absent here, such as 404, 408,
            /// 429, 502, 503, 504 or 0, remain retriable.
            /// </summary>
            private bool IsNotRetriableError(long responseCode)
            {
                if (responseCode == 400 || // BadRequest
                    responseCode == 401 || // Unauthorized
                    responseCode == 402 || // Payment Required
                    responseCode == 403 || // Forbidden
                    responseCode == 405 || // Method Not Allowed
                    responseCode == 406 || // Not Acceptable
                    responseCode == 407 || // Proxy Authentication Required
                    responseCode == 410 || // Gone
                    responseCode == 411 || // Length Required
                    responseCode == 412 || // Precondition failed
                    responseCode == 413 || // Request Entity Too Large
                    responseCode == 414 || // Request-URI Too Large
                    responseCode == 415 || // Unsupported Media Type
                    responseCode == 416 || // Requested Range Not Satisfiable
                    responseCode == 417 || // Expectation Failed
                    responseCode == 421 || // Misdirection Request
                    responseCode == 422 || // Unprocessable Entity
                    responseCode == 424 || // Failed Dependency
                    responseCode == 431 || // Request Header Fields Too Large
                    responseCode == 451 || // Unavailable For Legal Reasons
                    responseCode == 500 || // Internal Server Error
                    responseCode == 501 || // Not Implemented
                    responseCode == 505 || // HTTP Version Not Supported
                    responseCode == 506 || // Variant Also Negotiates
                    responseCode == 507 || // Insufficient Storage
                    responseCode == 508 || // Loop Detected
                    responseCode == 510 || // Not Extended
                    responseCode == 511)   // Network Authentication Required
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Schedules the fetch on the controller: it waits the backoff delay with jitter before
            /// DownloadFile starts, and onFinished receives the response.
            /// </summary>
            public void run()
            {
                this.manager.StartCoroutine(this.manager.WaitForBackoff(this, this.timeOut, onFinished, true));
            }

            /// <summary>
            /// Runs when the HTTP attempt ends. The raw data is transformed (textures loaded) and
            /// memory-cached first. The request then leaves the in-progress list and the registry
            /// before any callback fires, so a callback that requests the same URL starts a new
            /// request instead of joining this finished one. Success needs both no error and
            /// non-null transformed data.
            /// </summary>
            private void onFinished(HTTPClient.ResponseData response, object data)
            {
                var shouldRetry = false;
                
                try
                {
                    ResultData = DownloadController.TransformData(this.Type, this.Url, data);

                    if (ResultData != null && DownloadController.HasFlags(this.Cache, CacheType.InMemory))
                    {
                        manager.SetInMemCache(baseName, ResultData);
                    }

                    this.manager.onRequestFinished(this);

                    if (!response.HasError && ResultData != null)
                    {
                        this.DoComplete(true, ResultData);
                    }
                    else if (canRetry(response))
                    {
                        shouldRetry = true;
                    }
                    else
                    {
                        this.DoComplete(false, null);
                    }
                }
                finally
                {
                    // The finally keeps the queue moving even if a step above throws. A retry
                    // re-registers this same object, keeping its backoff state and callbacks, and
                    // addRequest then drives ProcessNextRequests; otherwise the next queued
                    // request is started directly.
                    if (shouldRetry)
                    {
                        this.manager.addRequest(this);
                    }
                    else
                    {
                        this.manager.ProcessNextRequests();
                    }
                }
            }
        }


        public bool PauseDownloads;

        /// <summary>
        /// Counts DownloadFile coroutines whose HTTP operation has not finished; the throttle uses
        /// the in-progress lists, not this count.
        /// </summary>
        private int activeDownloads;

        /// <summary>
        /// Soft limit on in-progress requests; very high priority requests may push the total up to
        /// twice this value (10 with the default 5).
        /// </summary>
        public int MaxActiveDownloads = 5;

        /// <summary>
        /// 10*1024*1024 = 10,485,760, the maximum size given to the memory LRU cache when
        /// Initialize calls ResizeMemCache.
        /// </summary>
        public int MemCacheSize = 10*1024*1024;

        /// <summary>
        /// Once set, Download always fetches remotely, downloads are not written to disk,
        /// descriptor saves are skipped and HandleUpdate runs no flush; Initialize clears it and
        /// rechecks the directories.
        /// </summary>
        private bool HasDiskErrors;
        /// <summary>
        /// Cap on files deleted per flush in FlushWorker; zero or negative means no cap.
        /// </summary>
        public int PurgeRate;

        /// <summary>
        /// Server cache version, read from and saved to the descriptor. Initialize compares it with
        /// the server setting to clear the cache, and image URLs carry it as a query argument.
        /// </summary>
        public int CacheServerVersion;
        protected GameClient gameClient;

        /// <summary>
        /// Contents of cache.json: the keys version, server_version, touched and game_version, plus
        /// one section per file type, named by GetCacheSection, that maps a hashed file name to a
        /// table with its cache type and value.
        /// </summary>
        private Hashtable cacheDescriptor;
        /// <summary>
        /// Texture cache keyed by the SHA1 of the URL, holding each texture through a shared
        /// pointer.
        /// </summary>
        private LRUCache<SharedPointer<SharedObjectPointee<UnityEngine.Texture>>, SizeConstraint> memCache;
        /// <summary>
        /// Marks a pending flush; flushTimer holds the seconds left until HandleUpdate runs it.
        /// </summary>
        private bool flush;
        private float flushTimer;
        /// <summary>
        /// Scene name from the last Initialize; SceneLifeTime entries are stamped with it and
        /// compared against it.
        /// </summary>
        private string sceneName;

        /// <summary>
        /// Full paths of cache files waiting to be deleted at the next flush. A path is dropped
        /// from this list when Download reuses the file or DownloadFile rewrites it, so an older
        /// purge does not delete a fresh file.
        /// </summary>
        private List<String> pendingToBeRemoved = new List<string>();

        /// <summary>
        /// Set by the first Initialize call, which is the only call that loads the descriptor from
        /// disk.
        /// </summary>
        public bool Initialized
        {
            get;
            private set;
        }

        /// <summary>
        /// Textures are turned into a Texture by Utils.LoadOrCastTexture, used by both the remote
        /// path and the disk path; any other type is returned unchanged.
        /// </summary>
        public static object TransformData(FileType Type, string Url,object data)
        {
            if (IsFileType(Type, FileType.texture))
            {
                return Utils.LoadOrCastTexture(data, Url);
            }

            return data;
        }

        /// <summary>
        /// Asleep while the mutex is held. ProcessNextRequests starts nothing then, so queued
        /// requests wait while in-flight ones still finish.
        /// </summary>
        public bool IsAsleep { get { return !this.sleppMutex.IsOpen; } }
        public void Sleep() { this.sleppMutex.Acquire(); }
        /// <summary>
        /// Releasing the mutex alone does not resume work, so Wakeup also restarts the queue.
        /// </summary>
        public void Wakeup() { this.sleppMutex.Release(); ProcessNextRequests(); }

        /// <summary>
        /// Queue for the disk read and write jobs; their results return to the main thread through
        /// TaskRunner.QueueOnMainThread.
        /// </summary>
        private AsyncJobQueue jobQueue = new AsyncJobQueue(null);

        /// <summary>
        /// Each priority has a FIFO queue of waiting requests and a list of started ones.
        /// getPriorityQueue and getPriorityList map a type to the pair using the same bit order, so
        /// a request is removed from the same list it was added to.
        /// </summary>
        private Queue<DownloadRequest> queueLow = new Queue<DownloadRequest>();
        private List<DownloadRequest> lowInProgress = new List<DownloadRequest>();

        private Queue<DownloadRequest> queueNormal = new Queue<DownloadRequest>();
        private List<DownloadRequest> normalInProgress = new List<DownloadRequest>();

        private Queue<DownloadRequest> queueHigh = new Queue<DownloadRequest>();
        private List<DownloadRequest> highInProgress = new List<DownloadRequest>();

        private Queue<DownloadRequest> queueVeryHigh = new Queue<DownloadRequest>();
        private List<DownloadRequest> veryHighInProgress = new List<DownloadRequest>();

        /// <summary>
        /// Maps an exact URL to its queued or in-flight request, so a second Download of that URL
        /// only adds callbacks.
        /// </summary>
        private Dictionary<string, DownloadRequest> requestRegistry = new Dictionary<string, DownloadRequest>();

        private SimpleMutex sleppMutex = new SimpleMutex("DownloadController");

        /// <summary>
        /// Drains the queue and completes each waiting request as failed, which runs all of its
        /// merged callbacks.
        /// </summary>
        private void ClearPendingQueue(ref Queue<DownloadRequest> queue)
        {
            while (queue.Count > 0)
            {
                DownloadRequest request = queue.Dequeue() as DownloadRequest;
                request.DoComplete(false, null);
            }
        }

        public void ClearPendingRequests()
        {
        }

        /// <summary>
        /// Started requests across all priorities, including those still in their backoff wait;
        /// this count, not activeDownloads, is what the throttle checks.
        /// </summary>
        private int activeRequests
        {
            get
            {
                return this.lowInProgress.Count
                    + this.normalInProgress.Count
                    + this.highInProgress.Count
                    + this.veryHighInProgress.Count;
            }
        }

        private int pendingRequests
        {
            get
            {
                return this.queueLow.Count
                    + this.queueNormal.Count
                    + this.queueHigh.Count
                    + this.queueVeryHigh.Count;
            }
        }

        /// <summary>
        /// Coroutine that sleeps for the backoff duration and then starts the actual download with
        /// the request's URL, type and cache settings; the timeout and finish handler come from the
        /// request's run.
        /// </summary>
        private IEnumerator WaitForBackoff(DownloadRequest request, float timeOut, System.Action<HTTPClient.ResponseData, object> onFinished, bool jitter)
        {
            yield return new WaitForSeconds(request.backoff.Duration(jitter));

            StartCoroutine(DownloadFile(request.Url, request.Type, request.Cache, request.CacheValue, timeOut, onFinished));
        }

        /// <summary>
        /// PriorityLow is tested first, then High, then VeryHigh; a type with none of these bits,
        /// such as plain texture (0x240), maps to normal.
        /// </summary>
        private List<DownloadRequest> getPriorityList(FileType fileType)
        {
            if (IsFileType(fileType, FileType.PriorityLow))
            {
                return this.lowInProgress;
            }
            else if (IsFileType(fileType, FileType.PriorityHigh))
            {
                return this.highInProgress;
            }
            else if (IsFileType(fileType, FileType.PriorityVeryHigh))
            {
                return this.veryHighInProgress;
            }
            else
            {
                return this.normalInProgress;
            }
        }
        private Queue<DownloadRequest> getPriorityQueue(FileType fileType)
        {
            if (IsFileType(fileType, FileType.PriorityLow))
            {
                return this.queueLow;
            }
            else if (IsFileType(fileType, FileType.PriorityHigh))
            {
                return this.queueHigh;
            }
            else if (IsFileType(fileType, FileType.PriorityVeryHigh))
            {
                return this.queueVeryHigh;
            }
            else
            {
                return this.queueNormal;
            }
        }

        /// <summary>
        /// Deduplicates by exact URL. A request for a URL that is already queued or in flight gives
        /// its callbacks to the existing request and is never enqueued itself. Either way the queue
        /// is pumped afterwards.
        /// </summary>
        private void addRequest(DownloadRequest request)
        {
            if (this.requestRegistry.ContainsKey(request.Url))
            {
                DownloadRequest currentRequest = this.requestRegistry[request.Url];
                currentRequest.AddOnComplete(request);
            }
            else
            {
                this.requestRegistry.Add(request.Url, request);
                Queue<DownloadRequest> priorityQueue = getPriorityQueue(request.Type);
                priorityQueue.Enqueue(request);
            }

            ProcessNextRequests();
        }

        /// <summary>
        /// Removes every in-progress entry whose URL matches case-insensitively, then the request
        /// itself by reference, then its exact-URL registry entry. After this, a retry can
        /// re-register the request in addRequest.
        /// </summary>
        private void onRequestFinished(DownloadRequest request)
        {
            List<DownloadRequest> requestsInProgress = getPriorityList(request.Type);

            for (int i = requestsInProgress.Count - 1; i >= 0; i--)
            {
                if (requestsInProgress[i].Url.EqualsIgnoreCase(request.Url))
                    requestsInProgress.RemoveAt(i);
            }

            requestsInProgress.Remove(request);
            this.requestRegistry.Remove(request.Url);
        }

        /// <summary>
        /// Starts requests while the controller is awake, something is queued and fewer than twice
        /// MaxActiveDownloads are active. Below MaxActiveDownloads any priority may start; from
        /// there up to the double limit only very high requests start. With the default 5: at 5
        /// active, a queued high request waits and a very high one starts; at 10 nothing starts.
        /// Each started request leads to a recursive call, so one call fills all free slots.
        /// </summary>
        private void ProcessNextRequests()
        {
            if (!this.IsAsleep && this.pendingRequests > 0 && (this.MaxActiveDownloads * 2) > this.activeRequests)
            {
                // Don't start more requests if we have more than the max active download requests, except if its a very high priority file request
                if (this.MaxActiveDownloads > this.activeRequests || this.queueVeryHigh.Count > 0)
                {
                    if (NextRequest())
                    {
                        //Recurse on the same thread to load up maximum downloads without
                        ProcessNextRequests();
                    }
                }
            }
        }

        /// <summary>
        /// Very high is served first with no slot check of its own, since ProcessNextRequests
        /// already let it through; high, normal and low follow in that order and each needs a free
        /// slot under MaxActiveDownloads. Returning false ends the recursion in
        /// ProcessNextRequests.
        /// </summary>
        private bool NextRequest()
        {
            if (this.queueVeryHigh.Count > 0)
            {
                return ProcessRequest(this.queueVeryHigh, this.veryHighInProgress);
            }
            if (this.MaxActiveDownloads > this.activeRequests &&
                this.queueHigh.Count > 0)
            {
                return ProcessRequest(this.queueHigh, this.highInProgress);
            }

            if (this.MaxActiveDownloads > this.activeRequests &&
                this.queueNormal.Count > 0)
            {
                return ProcessRequest(this.queueNormal, this.normalInProgress);
            }

            if (this.MaxActiveDownloads > this.activeRequests &&
                this.queueLow.Count > 0)
            {
                return ProcessRequest(this.queueLow, this.lowInProgress);
            }

            return false;
        }

        /// <summary>
        /// Moves the head of the queue into its in-progress list before run, so the request counts
        /// against the limit during its backoff wait as well.
        /// </summary>
        private bool ProcessRequest(Queue<DownloadRequest> priorityQueue, List<DownloadRequest> inProgressList)
        {
            DownloadRequest request = priorityQueue.Dequeue();
            inProgressList.Add(request);
            request.run();

            return true;
        }

        /// <summary>
        /// Keeps the controller alive across scenes, registers it for HandleUpdate and ties
        /// Initialize to each completed scene travel, passing the new scene name.
        /// </summary>
        private void Awake()
        {
            this.MakePersistent();
            GameController.RegisterUpdateCallback(this);
            Events.PersistentEventManager<Events.GlobalEventManager>.AddListener<Events.AppLifeCycleTravelCompletedEvent>(Initialize);
        }

        private void Start()
        {
            gameClient = GameClient.Get();
        }

        /// <summary>
        /// Unregisters so the update loop stops calling a destroyed component.
        /// </summary>
        void OnDestroy()
        {
            GameController.UnregisterUpdateCallback(this);
        }

        /// <summary>
        /// Counts down a scheduled flush by frame time and runs FlushWorker when the timer expires;
        /// a failed flush is rescheduled 10 seconds out. Nothing is flushed while disk errors are
        /// flagged.
        /// </summary>
        public void HandleUpdate()
        {
            if (this.flush && !this.HasDiskErrors)
            {
                this.flushTimer -= Time.deltaTime;
                if (this.flushTimer <= 0)
                {
                    this.flush = false;
                    if (!FlushWorker())
                    {
                        PSLog.W(CommonLogCategories.DownloadController, true).Invoke(PSLog.Format("Failed to flush download cache, retrying in 10 seconds"));
                        Flush( 10 );
                    }
                }
            }

        }

        public void HandleLateUpdate()
        {

        }

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return isActiveAndEnabled;
        }

        /// <summary>
        /// Descriptor section name for a file type: "texture" gives "cache_texture".
        /// </summary>
        private static string GetCacheSection(string section)
        {
            return "cache_" + section.ToLower();
        }

        private static string GetDownloadBasePath()
        {
            return Utils.CombinePaths(Application.persistentDataPath, "download_cache");
        }

        /// <summary>
        /// Builds persistentDataPath/download_cache/&lt;type name&gt;/&lt;fileName&gt;, the same
        /// layout Download and DownloadFile use for cached files.
        /// </summary>
        public static string GetDownloadPath(FileType type, string fileName)
        {
            return Utils.CombinePaths(GetDownloadBasePath(), type.ToString(), fileName);
        }

        /// <summary>
        /// True only when every bit of flags is set: HasFlags(ExpireTimeMem, InMemory) is (0x28
        /// &amp; 0x20) == 0x20, true, while HasFlags(SceneLifeTime, InMemory) is false.
        /// </summary>
        public static bool HasFlags(CacheType cacheType, CacheType flags)
        {
            return (cacheType & flags) == flags;
        }

        public static bool IsFileType(FileType fileType, FileType flags)
        {
            return (fileType & flags) == flags;
        }

        public void Initialize(Events.AppLifeCycleTravelCompletedEvent evt) { Initialize(evt.NewScene); }

        /// <summary>
        /// Runs on startup travel and on every later scene change. The scene name is set before
        /// validation, so SceneLifeTime entries stamped with another scene fail CheckCache and are
        /// purged here.
        /// </summary>
        public void Initialize(string currentScene = null)
        {
            PSLog.L(CommonLogCategories.DownloadController, true).Invoke(PSLog.Format("Initialize DownloadController:\n Path: {0}\n Scene:{1}",
                GetDownloadBasePath(), currentScene));

            // Recreates the memory cache, which empties it, only when MemCacheSize differs from
            // the current cache's maximum.
            this.ResizeMemCache(MemCacheSize);
            this.sceneName = currentScene;
            this.HasDiskErrors = false;
            try
            {
                Directory.CreateDirectory(GetDownloadBasePath());
            }
            catch (Exception ex)
            {
                PSLog.F(CommonLogCategories.DownloadController, true, ex).Invoke(PSLog.Format("Can not initialize cache, disk errors detected. Download cache will only cache in memory. Error: {0}", ex));
                this.HasDiskErrors = true;
            }

            // Only the first call reads cache.json. Later calls keep the in-memory descriptor and
            // compare the server cache version only once global services have started.
            if (!this.Initialized)
            {
                this.Initialized = true;
                this.LoadCacheDescriptor();
            }
            else if (GameController.GetInstance().globalSerivicesStarted)
            {
                int newServerVersion = DefaultGameServerSettings.CacheVersion;

                // A server version change empties the whole descriptor; the per-type scan below
                // then finds every file unlisted and queues it for deletion.
                if (newServerVersion!=CacheServerVersion)
                {
                    PSLog.W(CommonLogCategories.DownloadController, true).Invoke(PSLog.Format("Download Cache cleared due to server version change: {0} -> {1}", CacheServerVersion, newServerVersion));
                    this.cacheDescriptor = new Hashtable();
                    CacheServerVersion = newServerVersion;
                    Flush();
                }
            }

            // For each FileType name, makes its folder, ensures its descriptor section, then
            // reconciles files and entries in both directions.
            foreach (var type in Utils.GetValues<FileType>())
            {
                string typeIndex = type.ToString();
                string cacheSection = GetCacheSection(typeIndex);
                string directory = Utils.CombinePaths(GetDownloadBasePath(), typeIndex);
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    PSLog.F(CommonLogCategories.DownloadController, true, ex).Invoke(PSLog.Format("Can not initialize type cache, disk errors detected. Download cache will only cache in memory. Error: {0}", ex));
                    this.HasDiskErrors = true;
                    // A folder that cannot be created stops the whole scan, leaving later types
                    // unchecked, and caching runs in memory only.
                    break;
                }


                //Make sure there is a section in the cache descriptor
                AddKey(cacheSection, new Hashtable());

                List<string> foundValues = new List<string>();

                // find all cached items and check to make sure there is a cache entry for it.
                String[] files = Directory.GetFiles(directory);
                foreach (String file in files)
                {
                    String fileName = Path.GetFileName(file);
                    // Any file without a valid descriptor entry (unlisted, expired, another scene
                    // or version) is marked for deletion and its entry is dropped.
                    if (!this.CheckCache(fileName, type))
                    {
                        this.RemoveCache(fileName, type, true);    // remove it forever if we need to
                    }
                    
                    foundValues.Add(fileName);
                }

                //Check for values in the cache descriptor and ensure there is an item and remove it if not.
                List<string> valuesToRemove = new List<string>();
                // Keys are copied out first because RemoveCache edits this section, which cannot
                // change while it is being enumerated.
                Hashtable descriptors = (Hashtable)this.cacheDescriptor[cacheSection];
                foreach (DictionaryEntry entry in descriptors)
                {
                    valuesToRemove.Add(entry.Key.ToString());
                }

                foreach(var value in valuesToRemove)
                {
                    if(foundValues.Contains(value))
                        continue;

                    // An entry whose file was not found fails CheckCache through its
                    // file-existence test, so the entry is dropped.
                    if (!this.CheckCache(value,type))
                        this.RemoveCache(value, type, true);
                    
                }
            }

            //Remove any folder that is not part of the FileType Enum
            {
                // Folders whose name does not parse as a FileType are deleted at once together
                // with their descriptor section; a flush is then scheduled to save the pruned
                // descriptor.
                string[] directories = Directory.GetDirectories(GetDownloadBasePath());
                foreach (string directory in directories)
                {
                    var dirName = Path.GetFileName(directory);
                    try
                    {
                        FileType type = Utils.EnumFromString<FileType>(dirName);
                    }
                    catch (ArgumentException)
                    {
                        PSLog.W(CommonLogCategories.DownloadController, true).Invoke(PSLog.Format("Deleting invalid cache section {0}", dirName));
                        this.RemoveKey(GetCacheSection(dirName));
                        Directory.Delete(directory, true);
                    }

                }
                this.Flush();
            }
            
        }

        /// <summary>
        /// Adds only when the key is absent, so an existing section keeps its entries; does nothing
        /// without a descriptor.
        /// </summary>
        private void AddKey(string key, object value)
        {
            if (this.cacheDescriptor != null)
            {
                if (!this.cacheDescriptor.ContainsKey(key))
                {
                    this.cacheDescriptor.Add(key, value);
                }
            }
        }
        /// <summary>
        /// Inserts or overwrites; does nothing without a descriptor.
        /// </summary>
        private void SetKey(string key, object value)
        {
            if (this.cacheDescriptor != null)
            {
                if (this.cacheDescriptor.ContainsKey(key))
                {
                    this.cacheDescriptor[key] = value;
                }
                else
                {
                    this.cacheDescriptor.Add(key, value);
                }
            }
        }

        private void RemoveKey(string key)
        {
            if (this.cacheDescriptor.ContainsKey(key))
            {
                this.cacheDescriptor.Remove(key);
            }
        }

        /// <summary>
        /// Queues the file for deletion at the next flush rather than deleting it now, and removes
        /// its descriptor entry. Only an actual entry removal schedules a flush, one second out.
        /// </summary>
        private void RemoveCache(string key, FileType fileType, bool deleteOnDisk = true)
        {

            string typeString = fileType.ToString();

            if (deleteOnDisk)
            {
                String fullPath = Utils.CombinePaths(GetDownloadBasePath(), typeString, key);
                pendingToBeRemoved.AddUnique(fullPath);
                if (!pendingToBeRemoved.Contains(fullPath))
                {
                    pendingToBeRemoved.Add(fullPath);
                }
            }

            if (this.cacheDescriptor != null)
            {
                Hashtable section = (Hashtable)this.cacheDescriptor[GetCacheSection(typeString)];
                if (section.ContainsKey(key))
                {
                    section.Remove(key);
                    this.Flush(1.0f);    // Flush very very soon afterwards. This will reduce multiple consecutive large writes from an old client
                }
            }
        }

        /// <summary>
        /// Reads cache.json and keeps it only if its version equals CacheVersion; with no version
        /// key the log shows -1 as the old value. A failed read or a mismatch leaves an empty
        /// descriptor and schedules a save. On a mismatch CacheServerVersion becomes 0; otherwise
        /// it is read from server_version, defaulting to 0.
        /// </summary>
        private void LoadCacheDescriptor()
        {
            if (this.HasDiskErrors)
            {
                this.cacheDescriptor = new Hashtable();
                return;
            }
            
            try
            {
                String cachePath = Utils.CombinePaths(GetDownloadBasePath(), "cache.json");
                this.cacheDescriptor = Utils.ReadHashFromFile(cachePath);

                // if we can't load it or we see no version then reset the cache
                if (this.cacheDescriptor != null)
                {
                    if (!this.cacheDescriptor.ContainsKey("version") || Convert.ToInt32(this.cacheDescriptor["version"]) != CacheVersion)
                    {
                        if(!this.cacheDescriptor.ContainsKey("version"))
                        {
                            this.SetKey("version", -1);
                        }

                        PSLog.W(CommonLogCategories.DownloadController, true).Invoke(PSLog.Format("Download Cache cleared due to controller version change: {0} -> {1}", this.cacheDescriptor["version"], DownloadController.CacheVersion));
                        this.cacheDescriptor = null;
                    }
                    this.CacheServerVersion = (this.cacheDescriptor == null || !this.cacheDescriptor.ContainsKey("server_version")) ? 0 : Convert.ToInt32(this.cacheDescriptor["server_version"]);
                }
            }
            catch (Exception ex) // we failed to load it. Something went haywire.. just reset the cache
            {
                PSLog.W(CommonLogCategories.DownloadController, true).Invoke(PSLog.Format("Failed to load cache descriptor. Resetting to default.\n{0}", ex.ToString()));
                this.cacheDescriptor = null;
            }

            if (this.cacheDescriptor == null)
            {
                this.cacheDescriptor = new Hashtable();
                this.Flush();
            }
        }

        /// <summary>
        /// Schedules a save rather than performing one. Each call restarts the timer, so a burst of
        /// updates leads to one write: UpdateCache sets 5 seconds, and a later RemoveCache call
        /// shortens it to 1. Times under 1 second are raised to 1.
        /// </summary>
        public void Flush(float time = 5.0f)
        {
            this.flush = true;
            this.flushTimer = System.Math.Max(1.0f, time);//Never flush on the same frame. Let the current frame complete and open all descriptors
        }

        //Returns true if successful otherwise flush should be retried
        private bool FlushWorker()
        {
            // Deletes queued files from the end of the list, then saves the descriptor. When
            // PurgeRate is positive, the loop stops once more than PurgeRate files are deleted, so
            // PurgeRate 3 allows 4 deletions per flush and the rest wait. Each tried path leaves
            // the list in the finally whether the file existed or not. A failed delete is logged
            // and rethrown, so the descriptor is not saved on that flush.
            int purgeCount = 0;
            for (int i = (this.pendingToBeRemoved.Count - 1); i >= 0; i--)
            {
                if (this.PurgeRate > 0 && purgeCount > this.PurgeRate)
                {
                    break;
                }
                try
                {
                    if (File.Exists(this.pendingToBeRemoved[i]))
                    {
                        File.Delete(this.pendingToBeRemoved[i]);
                        purgeCount++;
                    }
                }
                catch (Exception ex)
                {
                    PSLog.F(CommonLogCategories.DownloadController, true, ex).Invoke(PSLog.Format("Failed to purge directory. Possible disk error. Error: {0}", ex));
                    throw new System.Exception("Failed to purge directory. Possible disk error. Cache disabled!", ex);
                }
                finally
                {
                    this.pendingToBeRemoved.RemoveAt(i);
                }
            }

            return this.SaveCacheDescriptor();
        }

        /// <summary>
        /// Stamps the version keys and a Unix timestamp, then writes cache.json. It returns true
        /// while disk errors are flagged, so HandleUpdate does not reschedule. A write exception
        /// sets the flag and returns false; the flush that HandleUpdate then schedules never runs
        /// while the flag stays set.
        /// </summary>
        private bool SaveCacheDescriptor()
        {
            if (this.HasDiskErrors)return true;

            this.SetKey("touched", Utils.GetCurrentUnixTimestampSeconds());
            this.SetKey("version", CacheVersion);
            this.SetKey("server_version", this.CacheServerVersion);
            this.SetKey("game_version", GameController.GetInstance().Client.GameVersion);

            try
            {
                string cachePath = Utils.CombinePaths(GetDownloadBasePath(), "cache.json");
                return Utils.WriteToFile(cachePath, this.cacheDescriptor);
            }
            catch (Exception ex)
            {
                PSLog.F(CommonLogCategories.DownloadController, true, ex).Invoke(PSLog.Format("Failed to save cache descriptor. Possible disk errors. Disable cache.\n{0}", ex.ToString()));
                this.HasDiskErrors = true;
                return false;
            }
        }

        /// <summary>
        /// The first policy bit found decides. ExpireTime needs the stored Unix time to lie in the
        /// future, ApplicationLifeTime needs the stored session count to equal the num_sessions
        /// PlayerPrefs value, SceneLifeTime needs the stored scene name to match, and Version needs
        /// the stored game version to match. With none of these bits the entry is valid; a value
        /// that fails to parse is logged and counts as invalid.
        /// </summary>
        private bool ValidateCache(string fileName, string value, CacheType cacheType)
        {
            try
            {
                if (HasFlags(cacheType, CacheType.ExpireTime))
                {
                    long expireTime = Convert.ToInt64(value);
                    return (expireTime > Utils.GetCurrentUnixTimestampSeconds());
                }
                else if (HasFlags(cacheType, CacheType.ApplicationLifeTime))
                {
                    int sesstions = Convert.ToInt32(value);
                    return (sesstions == PlayerPrefs.GetInt("num_sessions", 0));
                }
                else if (HasFlags(cacheType, CacheType.SceneLifeTime))
                {
                    return (value.Equals(this.sceneName));
                }
                else if (HasFlags(cacheType, CacheType.Version))
                {
                    return (Convert.ToInt32(value) == GameController.GetInstance().Client.GameVersion);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                PSLog.W(CommonLogCategories.DownloadController, true).Invoke(PSLog.Format("Failed to check cache value.\n{0}", ex.ToString()));
            }

            return false;
        }

        /// <summary>
        /// Produces the stored value that ValidateCache later checks. ExpireTime adds the caller's
        /// value in seconds to now: cacheValue "3600" at Unix time 1000 stores "4600", valid while
        /// now is below 4600. Other policies store the current session count, scene name or game
        /// version and ignore cacheValue; with no policy bit, or on a parse failure, the value is
        /// empty.
        /// </summary>
        private string BuildCache(CacheType cacheType, string fileName, string cacheValue)
        {
            try
            {
                if (HasFlags(cacheType, CacheType.ExpireTime))
                {
                    long expireTime = Convert.ToInt64(cacheValue) + Utils.GetCurrentUnixTimestampSeconds();
                    return expireTime.ToString();
                }
                else if (HasFlags(cacheType, CacheType.ApplicationLifeTime))
                {
                    return (PlayerPrefs.GetInt("num_sessions", 0)).ToString();
                }
                else if (HasFlags(cacheType, CacheType.SceneLifeTime))
                {
                    return (this.sceneName);
                }
                else if (HasFlags(cacheType, CacheType.Version))
                {
                    return GameController.GetInstance().Client.GameVersion.ToString();
                }
            }
            catch (Exception ex)
            {
                PSLog.W(CommonLogCategories.DownloadController, true).Invoke(PSLog.Format("Failed to build new cache value.\n{0}", ex.ToString()));
            }

            return string.Empty;
        }

        /// <summary>
        /// Valid only if the type's section lists the file, its stored policy and value pass
        /// ValidateCache, and the file exists under the type's folder.
        /// </summary>
        public bool CheckCache(string fileName, FileType fileType)
        {
            bool valid = false;
            Hashtable section = (Hashtable)this.cacheDescriptor[GetCacheSection(fileType.ToString())];
            if (section.ContainsKey(fileName))
            {
                Hashtable cache = (Hashtable)section[fileName];
                CacheType cacheType = Utils.EnumFromString<CacheType>(cache["type"].ToString());

                string cacheValue = !cache.ContainsKey("value") ? string.Empty : cache["value"].ToString();
                
                try
                {
                    valid = ValidateCache(fileName, cacheValue, cacheType);
                }
                catch (Exception ex)
                {
                    PSLog.W(CommonLogCategories.DownloadController, true).Invoke(PSLog.Format("Cache item invalid for {0}.\n{1}", fileName, ex.ToString()));
                    valid = false;
                }

                valid &= File.Exists(Utils.CombinePaths(GetDownloadBasePath(), fileType.ToString(), fileName));
            }
            return valid;
        }

        /// <summary>
        /// Replaces any entry for the file with a type and value built now, so an ExpireTime entry
        /// restarts its expiry on each download; then schedules a save.
        /// </summary>
        private void UpdateCache(string fileName, FileType fileType, CacheType cacheType, string cacheValue)
        {
            Hashtable section = (Hashtable)this.cacheDescriptor[GetCacheSection(fileType.ToString())];
            // A texture with a priority bit (e.g. "PriorityHigh, texture") has no section from Init.
            if (section == null) AddKey(GetCacheSection(fileType.ToString()), section = new Hashtable());
            if (section.ContainsKey(fileName))
            {
                section.Remove(fileName);
            }

            Hashtable newCache = new Hashtable();
            newCache.Add("type", cacheType.ToString());
            newCache.Add("value", BuildCache(cacheType, fileName, cacheValue));

            section.Add(fileName, newCache);

            Flush();
        }

        private void ClearMemCache()
        {
            memCache.Clear();
        }

        /// <summary>
        /// Negative sizes become 0. A size change discards the current cache and every texture in
        /// it, since the new LRU starts empty.
        /// </summary>
        public void ResizeMemCache(int newSize)
        {
            MemCacheSize = Math.Max(0, newSize);
            if (memCache == null)
            {
                memCache = new LRUCache<SharedPointer<SharedObjectPointee<UnityEngine.Texture>>,SizeConstraint>(MemCacheSize);
            }

            else if (memCache.MaxCacheSize != MemCacheSize)
            {
                memCache.Clear();
                memCache = new LRUCache<SharedPointer<SharedObjectPointee<UnityEngine.Texture>>, SizeConstraint>(MemCacheSize);
            }
           
        }

        /// <summary>
        /// Returns null for an empty key, no cache, a miss or a pointer that is no longer valid;
        /// Download treats null as a memory miss.
        /// </summary>
        private object FindMemCache(string fileName)
        {
            SharedPointer<SharedObjectPointee<UnityEngine.Texture>> cacheInfo = null;
            if (string.IsNullOrEmpty(fileName) || memCache == null || ! memCache.GetFromCache(fileName, out cacheInfo) || cacheInfo.IsValid()==false)
            {
                return null;
            }

            return cacheInfo.Pointee.Data;
        }

        /// <summary>
        /// Wraps the data as a texture in a shareable pointer stored under the key; returns false
        /// when the key, the data or the cache is missing.
        /// </summary>
        private bool SetInMemCache(string fileName, object data)
        {
            if (string.IsNullOrEmpty(fileName) || data == null || memCache == null)
            {
                return false;
            }

            memCache.AddToCache(fileName, SharedPointer<SharedObjectPointee<UnityEngine.Texture>>.MakeShareable(new SharedObjectPointee<UnityEngine.Texture>(data as UnityEngine.Texture)));
            return true;
        }

        /// <summary>
        /// Works only on the texture section and folder: the file is queued for deletion, its entry
        /// and memory copy are dropped, and OnDownloadCacheCleared is raised with the key.
        /// </summary>
        public void ClearFromCache(string fileName)
        {
            if (StringUtils.IsValid(fileName))
            {
                this.RemoveCache(fileName, FileType.texture, true);
                memCache.RemoveFromCache(fileName);
                Events.PersistentEventManager<Events.GlobalEventManager>.TriggerEvent(new OnDownloadCacheCleared(fileName));
            }
        }

        /// <summary> Download a file using the downlaod controller </summary>
        public void Download(string url, FileType fileType, CacheType cacheType, object cacheValue, Action<bool, object> OnCompleted)
        {
            // Picks a source. Memory is used when the disk entry is valid and an InMemory copy
            // exists, disk when only the entry is valid, and the network otherwise. Memory hits
            // call OnCompleted before Download returns, disk reads complete later on the main
            // thread, and network requests go through the queues. An exception in the checks,
            // flagged disk errors or CacheType.None all force the network.
            bool success = false;
            string cacheValueStr = cacheValue == null ? string.Empty : cacheValue.ToString();
            object data = null;
            string baseName = string.Empty;
            string fileName = string.Empty;
            LoadType type = LoadType.FromRemote;

            try
            {
                // The SHA1 of the URL names both the disk file and the memory key, so one URL
                // always maps to one cache entry.
                baseName = CipherExt.GenerateSHA1(url);
                if (this.HasDiskErrors == false && !HasFlags(cacheType, CacheType.None) && CheckCache(baseName, fileType))
                {
                    fileName = Utils.CombinePaths(GetDownloadBasePath(), fileType.ToString(), baseName);
                    // Taking the path off the purge list keeps a pending flush from deleting a
                    // file that is about to be read.
                    pendingToBeRemoved.Remove(fileName);

                    if (HasFlags(cacheType, CacheType.InMemory))
                    {
                        // The memory copy is looked up only after the disk entry validates, so an
                        // expired or missing disk entry bypasses any memory copy.
                        data = FindMemCache(baseName);
                    }

                    if (data != null)
                    {
                        type = LoadType.FromMem;

                    }
                    else
                    {
                        type = LoadType.FromDisk;
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                PSLog.W(CommonLogCategories.DownloadController, true).Invoke(PSLog.Format("Failed to load file from cache.\n{0}", ex.ToString()));
                success = false;
            }

            if (success == false || this.HasDiskErrors || type == LoadType.FromRemote)
            {
                addRequest(new DownloadRequest(this,url, fileType, cacheType, cacheValueStr, OnCompleted));
            }
            else if (type == LoadType.FromDisk)
            {
                this.jobQueue.Enqueue(new AsyncJobDelegate(() => { LoadFile(fileName, baseName, url, fileType, cacheType, cacheValueStr, OnCompleted); }));
            }
            else
            {
                OnCompleted.SafeInvoke(true, data);
            }
        }
        /// <summary>
        /// Runs as a job on the job queue. A failed or null read falls back to a network request
        /// for the same URL; otherwise the data is transformed, returned and memory-cached, all on
        /// the main thread.
        /// </summary>
        private void LoadFile(string fileName, string baseName, string fallBackURL, FileType fileType, CacheType cacheType, string cacheValue, Action<bool, object> OnCompleted)
        {
            object data = null;
            try
            {
                data = Utils.ReadFromFile(fileName);
            }
            catch (Exception ex)
            {
                PSLog.F(CommonLogCategories.DownloadController, true, ex).Invoke(PSLog.Format("Failed to read file {0}. Possible disk error. Error: {1}", fileName, ex));
            }

            TaskRunner.QueueOnMainThread(() =>
            {
                if (data == null)
                {
                    addRequest(new DownloadRequest(this,fallBackURL, fileType, cacheType, cacheValue, OnCompleted));
                }
                else
                {
                    var tranformedData = TransformData(fileType, fallBackURL, data);
                    OnCompleted.SafeInvoke(true, tranformedData);
                    if (HasFlags(cacheType, CacheType.InMemory))
                    {
                        this.SetInMemCache(baseName, tranformedData);
                    }
                }
            });
        }

        /// <summary>
        /// Coroutine for one HTTP attempt. When caching is enabled, a texture response with a
        /// texture is written to disk as a job, and only after the write are the descriptor entry
        /// recorded, OnCompleted called and the memory cache filled; without disk caching
        /// OnCompleted runs right away. Errors and non-texture types report null data, which
        /// DownloadRequest handles as a failed attempt.
        /// </summary>
        private IEnumerator DownloadFile(string url, FileType fileType, CacheType cacheType, string cacheValue, float timeOut, System.Action<HTTPClient.ResponseData, object> OnCompleted)
        {
            ScriptProfiler.Start<DownloadImageStat>();
            AsyncOperation www = null;
            www = PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.Get(url, (response) =>
            {
                if (response.HasError)
                {
                    OnCompleted.SafeInvoke(response, null);
                    ScriptProfiler.Stop<DownloadImageStat>(null, url);
                } else {
                    var texture = response.GetTexture();
                    // Checks both texture bits, the same test as IsFileType(fileType,
                    // FileType.texture).
                    if ((fileType & FileType.texture) == FileType.texture && texture != null)
                    {
                        String baseName = CipherExt.GenerateSHA1(url);
                        String fileName = Utils.CombinePaths(GetDownloadBasePath(), fileType.ToString(), baseName);

                        // The file is about to be rewritten, so an older pending purge of this
                        // path is cancelled.
                        pendingToBeRemoved.Remove(fileName);

                        if (this.HasDiskErrors == false && !HasFlags(cacheType, CacheType.None))
                        {
                            try
                            {
                                this.jobQueue.Enqueue(new AsyncWriteToDiskTask(fileName, response.Data, () =>
                                {
                                    UpdateCache(baseName, fileType, cacheType, cacheValue);
                                    OnCompleted.SafeInvoke(response, texture);
                                    if (HasFlags(cacheType, CacheType.InMemory))
                                    {
                                        this.SetInMemCache(baseName, texture);
                                    }
                                    ScriptProfiler.Stop<DownloadImageStat>(null, url);
                                }));
                            }
                            catch (Exception ex)
                            {
                                PSLog.F(CommonLogCategories.DownloadController, true, ex).Invoke(PSLog.Format("Failed to save downloaded file.\n{0}", ex.ToString()));
                                this.HasDiskErrors = true;
                            }
                        }
                        else
                        {
                            OnCompleted.SafeInvoke(response, texture);
                        }
                    }
                    else
                    {
                        OnCompleted.SafeInvoke(response, null);
                        ScriptProfiler.Stop<DownloadImageStat>(null, url);
                    }
                }
            }, timeOut);

            // activeDownloads rises once the HTTP operation exists and falls when the operation
            // reports done.
            ++this.activeDownloads;


            while (!www.isDone)
            {
                yield return null;
            }

            --this.activeDownloads;
        }
        /// <summary>
        /// this also handles localizing image downloads. Simply pass the url and the download controller will attempt to download en/us/localized image based on locale settings.
        /// </summary>
        public void DownloadImage(
            string url,
            CacheType cacheType,
            object cacheValue,
            Action<bool, Texture2D> OnCompleted = null,
            bool tryLocalizedUrl = true,
            FileType fileType = FileType.texture)
        {
            // Extension of the given path, defaulting to .png; only the first localized fallback
            // uses it.
            string img_extension = Path.GetExtension(url);

            if (string.IsNullOrEmpty(img_extension))
                img_extension = ".png";

            string request_url = string.Empty;
            Dictionary<string, object> arguments = new Dictionary<string, object>();
            // Absolute URLs are downloaded as given, with no fallbacks. Relative paths become CDN
            // URLs with the cache versions as query arguments, which puts the versions into the
            // URL and so into its SHA1 cache key.
            bool noNeedTobuildUrl = url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("www.");
            if (noNeedTobuildUrl)
            {
                request_url = url;
            }
            else
            {
                // For a path such as ui/banner.jpg this gives <CDN>/ui/banner/<platform>/image.png
                // plus the query arguments.
                request_url = UriUtils.GetCDNUrl() + "/" + Utils.ToUnixPath(Path.GetDirectoryName(url)) + (!url.EndsWith("/") ? "/" : string.Empty) + Path.GetFileNameWithoutExtension(url) + "/" + ScreenUtils.CurrentScreenStaticResourcesPlatform() + "/image.png";
                arguments.Add("version", CacheVersion.ToString());
                arguments.Add("server_version", CacheServerVersion.ToString());
                arguments.Add("game_version", GameController.GetInstance().Client.GameVersion.ToString());
                request_url = request_url.BuildURL(arguments, false);
            }
            // texture is ORed into the caller's type so that priority-only types still pass the
            // texture checks. A success whose data is not a Texture2D is reported as false.
            Download(request_url, FileType.texture | fileType, cacheType, cacheValue, (success, data) =>
            {
                if (success)
                {
                    if (OnCompleted != null) OnCompleted(data != null && data is Texture2D, data as Texture2D);
                }
                else
                {
                    // if this is a localized image and it fails to load, try the default one
                    if (noNeedTobuildUrl || !tryLocalizedUrl)
                    {
                        if (OnCompleted != null) OnCompleted(false, null);
                    }
                    else
                    {
                        // First fallback, for ui/banner.jpg:
                        // <CDN>/ui/<platform>/banner<Locale>.jpg, where <Locale> is the validated
                        // locale code, capitalized.
                        string request_url2 = UriUtils.GetCDNUrl() + "/" + Utils.ToUnixPath(Path.GetDirectoryName(url)) + "/" + ScreenUtils.CurrentScreenStaticResourcesPlatform() + "/" + Path.GetFileNameWithoutExtension(url) + StringUtils.Capitalize(LocaleCodes.ValidateLocaleImage(Locales.GetInstance().LocaleCode)) + img_extension;
                        request_url2 = request_url2.BuildURL(arguments, false);

                        Download(request_url2, FileType.texture | fileType, cacheType, cacheValue,
                            (success2, data2) =>
                            {
                                // if this is a localized image and it is not availabe, try the default one
                                if (success2)
                                {
                                    if (OnCompleted != null) OnCompleted(data2 != null && data2 is Texture2D, data2 as Texture2D);
                                }
                                else
                                {
                                    // Second fallback:
                                    // <CDN>/ui/banner/<platform>/image<Locale>.png. If this fails
                                    // as well, all three URLs are logged and OnCompleted gets
                                    // false.
                                    string request_url3 = UriUtils.GetCDNUrl() + "/" + Utils.ToUnixPath(Path.GetDirectoryName(url)) + (!url.EndsWith("/") ? "/" : string.Empty) + Path.GetFileNameWithoutExtension(url) + "/" + ScreenUtils.CurrentScreenStaticResourcesPlatform() + "/image" + StringUtils.Capitalize(LocaleCodes.ValidateLocaleImage(Locales.GetInstance().LocaleCode)) + ".png";
                                    request_url3 = request_url3.BuildURL(arguments, false);

                                    Download(request_url3, FileType.texture | fileType, cacheType, cacheValue,
                                        (success3, data3) =>
                                        {
                                            if (success3)
                                            {
                                                if (OnCompleted != null) OnCompleted(data3 != null && data3 is Texture2D, data3 as Texture2D);
                                            }
                                            else
                                            {
                                                if (OnCompleted != null) OnCompleted(false, null);
                                                PSLog.E(CommonLogCategories.DownloadController, true).Invoke(PSLog.Format("Failed to download resource from '{0}' using '{1}', '{2}' or '{3}'", url, request_url, request_url2, request_url3));
                                            }
                                        });
                                }
                            });
                    }
                }
            });
        }

        /// <summary>
        /// Coroutine that starts DownloadImage for every path and yields until each one has called
        /// back. pendingImages goes to onPreloadStarted only after all requests are issued, so
        /// images served from memory during the loop are already subtracted; an empty list reports
        /// 0 and ends at once. A null cacheValue becomes 3600, which with the default ExpireTime
        /// keeps images for an hour.
        /// </summary>
        public IEnumerator PreloadImages(
            List<string> resources,
            Action<int> onPreloadStarted = null,
            Action<bool, string, Texture2D> onPreloadFinished = null,
            CacheType cacheType = CacheType.ExpireTime,
            object cacheValue = null)
        {
            int pendingImages = resources.Count;

            for (int i = 0; i < resources.Count; ++i)
            {
                string resource = resources[i];
                DownloadImage(resource, cacheType, cacheValue == null ? 3600 : cacheValue,
                    (success, tex2D) =>
                    {
                        --pendingImages;
                        // resource is a per-iteration local, so each callback reports its own
                        // path.
                        if (onPreloadFinished != null) onPreloadFinished(success, resource, tex2D);
                    }, true);
            }

            if (onPreloadStarted != null)
            {
                onPreloadStarted(pendingImages);
            }

            while (pendingImages > 0)
            {
                yield return null;
            }

        }
    }
}
