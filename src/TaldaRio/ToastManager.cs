/*
 * Queues toast requests, shows them in up to three stacked screen slots, and dismisses them once
 * their delay expires or when a scene change starts. Callers add data through AddNewToastData or
 * the static Fire helpers, and each handler on OnValidateToast can reject it. On every LateUpdate,
 * at most one queued item is taken from the queue, paired with a pooled WidgetToast, and slid into
 * slot 0 while older toasts shift down. The Last flag marks the only toast that DismissToast will
 * accept, so toasts leave from the bottom slot upward. While toasts are visible, the manager also
 * passes input on to its child widgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using static TaldaRio.UI.UITypes;
using TaldaRio.Widgets.Toasts;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Only the toast at the highest slot index has Last set after UpdateLast runs, and
    /// DismissToast uses that flag as its gate.
    /// </summary>
    public class ToastManager : PersistentSingleton<ToastManager, ReuseGameObject>, IInputHandler
    {
        private const int MAX_SIMULTANEOUS_TOASTS = 3;
        private const float TOAST_SHOW_ANIMATION_TIME = 0.6f;
        private const float TOAST_HIDE_ANIMATION_TIME = 0.3f;

        public GameObject toastTemplate;

        private readonly Queue<ToastData> dataQueu = new Queue<ToastData>();
        private GameObjectPool.Pool toastsPool;
        private readonly Transform[] positions = new Transform[MAX_SIMULTANEOUS_TOASTS];

        private List<WidgetToast> showingToasts = new List<WidgetToast>();

        public static bool isInitialized = false;

        public delegate bool ValidateToastDelegate(ToastData toast);
        public event ValidateToastDelegate OnValidateToast = null;

        public static void InitializeToastManager()
        {
            // The flag is set before instantiating, so repeated calls create at most one manager
            // prefab.
            if (!isInitialized)
            {
                isInitialized = true;
                // A game-specific prefab takes priority, and the shared resource is the fallback.
                if (Redirector.GameExists("Prefabs/Widgets/ToastManager"))
                {
                    Instantiate(Redirector.LoadResourceGame("Prefabs/Widgets/ToastManager"));
                }
                else
                {
                    Instantiate(Redirector.LoadResource("Prefabs/Widgets/ToastManager"));
                }
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            InitToastsPool();
            SetupToastPositions();
        }

        private void InitToastsPool()
        {
            // The pool starts with room for the three visible toasts and is configured to
            // auto-grow and persist.
            var poolConfig =
                new GameObjectPool.PoolConfig(MAX_SIMULTANEOUS_TOASTS, -1, GameObjectPool.PoolBehaviorType.AutoGrow | GameObjectPool.PoolBehaviorType.Persistent);
            toastsPool = GameObjectPool.Instance.InitPool(toastTemplate, poolConfig);
            toastsPool.Init();
        }

        private void SetupToastPositions()
        {
            for (int i = 0; i < MAX_SIMULTANEOUS_TOASTS; i++)
            {
                // Slot 0 is where new toasts appear, and higher indices are further down the
                // stack.
                positions[i] = transform.Find($"AnchorTopRight/{ "ToastPosition" }{i}");
            }
        }

        protected override void OnTravelToSceneStarted(string prevScene, string newScene)
        {
            base.OnTravelToSceneStarted(prevScene, newScene);
            // Every visible toast is hidden when leaving a scene, and CheckAndShowToast holds new
            // ones back until travel ends.
            DismissAll();
        }

        public void DismissAll()
        {
            // A copy is iterated because DismissToast removes entries from showingToasts. Last is
            // forced so that every toast passes the gate, not just the bottom one.
            WidgetToast[] toasts = showingToasts.ToArray();
            foreach (WidgetToast toast in toasts)
            {
                toast.Last = true;
                DismissToast(toast);
            }
        }

        protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
            base.OnTravelToSceneCompleted(prevScene, newScene);
            // The anchor is rebound to the new scene's game camera, and the manager registers with
            // that scene for input.
            var anchor = transform.Find("AnchorTopRight").GetComponent<tk2dCameraAnchor>();
            anchor.AnchorCamera = ScreenUtils.GetGameCamera().GetComponent<Camera>();
            GameController.Instance.CurrentScene.RegisterInputProcessor(this);
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();
            // Showing comes before the expiry check, so a toast created this frame is also
            // considered by it.
            CheckAndShowToast();
            CheckAndDismissToasts();
        }
        
        private void CheckAndShowToast()
        {
            // At most one toast is shown per frame, and nothing is shown while travelling or while
            // all three slots are in use.
            if (dataQueu.Count == 0 || Traveler.IsTraveling || showingToasts.Count >= MAX_SIMULTANEOUS_TOASTS)
            {
                return;
            }
            if (IsManualAbsent())
            {
                return;
            }

            CreateAndShowToast();
        }

        private bool IsManualAbsent()
        {
            if (GameController.Instance)
            {
                var currentScene = GameController.Instance.CurrentScene as GameScene;
                if (currentScene)
                {
                    // Toasts stay queued while the game scene is in manual-absent mode or waiting
                    // for users.
                    if (currentScene.ManualAbsentActive || currentScene.IsWaitingForUsers)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void CreateAndShowToast()
        {
            WidgetToast toast = GetActiveToastFromPool();
            InitializeToast(toast);
            ShowNewToast(toast);
        }

        private WidgetToast GetActiveToastFromPool()
        {
            GameObject newToastGameObject = toastsPool.Request();
            newToastGameObject.transform.parent = transform;
            newToastGameObject.SetActive(true);
            return newToastGameObject.GetComponent<WidgetToast>();
        }

        private void InitializeToast(WidgetToast toast)
        {
            toast.ResetSortingOrder();
            toast.OnManualDismiss = DismissToast;
            // This dequeue relies on CheckAndShowToast having already checked that the queue is
            // not empty.
            toast.InitData(this, dataQueu.Dequeue());
        }

        private void ShowNewToast(WidgetToast toast)
        {
            // Existing toasts must shift before the new one takes slot 0, and UpdateLast then
            // recomputes which toast is dismissable.
            MoveActivesOneDown();
            MoveToastToTopPosition(toast);
            UpdateLast();
        }

        private void MoveActivesOneDown()
        {
            foreach (WidgetToast activeToast in showingToasts)
            {
                // A toast already in the bottom slot stays where it is. The other toasts move one
                // slot down, are drawn above their previous order, and have Last set temporarily
                // until UpdateLast corrects it.
                if (activeToast.Position == MAX_SIMULTANEOUS_TOASTS - 1)
                {
                    continue;
                }

                activeToast.Position++;
                activeToast.MoveAction(positions[activeToast.Position].transform.position, TOAST_SHOW_ANIMATION_TIME, null);

                activeToast.IncreaseSortingOrder();
                activeToast.Last = true;
            }
        }

        private void MoveToastToTopPosition(WidgetToast toast)
        {
            toast.Last = true;
            toast.Position = 0;
            showingToasts.Add(toast);
            var startPosition = positions[0].position;
            toast.ShowAction(startPosition, TOAST_SHOW_ANIMATION_TIME, null);
        }

        private void UpdateLast()
        {
            WidgetToast toastWithMaxPosition = null;
            foreach (WidgetToast toast in showingToasts)
            {
                toast.Last = false;
                // For example, with toasts at positions 0, 1 and 2, only the one at 2 keeps Last
                // set to true.
                if (toastWithMaxPosition == null || toast.Position > toastWithMaxPosition.Position)
                {
                    toastWithMaxPosition = toast;
                }
            }

            if (toastWithMaxPosition != null)
            {
                toastWithMaxPosition.Last = true;
            }
        }

        public void DismissToast(WidgetToast toast)
        {
            // Calls for any toast that is not Last are ignored. This includes toasts above the
            // bottom one and toasts already hiding, whose Last was cleared below, so a toast is
            // never removed or returned to the pool twice.
            if (!toast.Last)
            {
                return;
            }

            toast.Last = false;
            showingToasts.Remove(toast);
            toast.HideAction(TOAST_HIDE_ANIMATION_TIME, () =>
            {
                // Once the hide animation ends, Last passes to the new bottom toast, and the
                // object goes back to the pool.
                UpdateLast();
                toastsPool.Return(toast.gameObject);
            });
        }

        private void CheckAndDismissToasts()
        {
            // Real time is used, so expiry does not depend on Time.timeScale.
            var currentTime = Time.realtimeSinceStartup;
            var dissmisedToasts = new List<WidgetToast>();
            foreach (WidgetToast toast in showingToasts)
            {
                // For example, ShowTime 10.0 with Delay 3.0 expires once the real time passes
                // 13.0. An expired toast that is not Last is kept until it becomes the bottom one.
                if (toast.ShowTime + toast.Data.Delay < currentTime)
                {
                    dissmisedToasts.Add(toast);
                }
            }

            // Dismissal happens in a second loop because DismissToast changes showingToasts, which
            // the first loop is enumerating.
            foreach (WidgetToast activeToast in dissmisedToasts)
            {
                DismissToast(activeToast);
            }
        }

        public void AddNewToastData<T>(T data) where T : ToastData
        {
            // Each handler is invoked separately because invoking a multicast delegate directly
            // returns only the last handler's result. The first false drops the toast without
            // enqueuing it.
            var list = OnValidateToast?.GetInvocationList();
            if (list != null)
            {
                foreach (var item in list)
                {
                    var validateToast = item as ValidateToastDelegate;
                    if (validateToast != null)
                    {
                        var valid = validateToast((ToastData) data);
                        if (!valid)
                        {
                            return;
                        }
                    }
                }
            }

            dataQueu.Enqueue(data);
        }

        public void AddNewToastData(AchievementSimple achiev)
        {
            // Null or invalid achievements are ignored silently.
            if (achiev == null || !achiev.IsValid) return;
            AddNewToastData(new AchievementToastData(achiev));
        }

        public static void FireToast(MessageToastData.MessageType type, string title, string message, float delay = 3.0f, WidgetToast.OnManualDismissDelegate onManualDismiss = null)
        {
            // This goes through Instance, so the manager must already exist; the default delay is
            // three seconds.
            Instance.AddNewToastData(new MessageToastData(type, title, message, delay, onManualDismiss));
        }

        public static void FireInfoToast(string title, string message)
        {
            FireToast(MessageToastData.MessageType.Info, title, message);
        }

        public static void FireErrorToast(string title, string message)
        {
            FireToast(MessageToastData.MessageType.Error, title, message);
        }

        public List<IInputHandler> GetInputWidgetList()
        {
            var widgetList = Node.GetAllChildrenInputProcessors(gameObject);
            widgetList.Sort(Widget.widgetInputSorter);

            return widgetList;
        }

        public bool HandleChildrenInput(InputData inputData)
        {
            var childList = GetInputWidgetList();
            if (childList != null && childList.Count > 0)
            {
                for (int i = 0; i < childList.Count; i++)
                {
                    // A handled input stops the search only when it is held. Otherwise the
                    // remaining children still receive it, and the method returns false.
                    if (childList[i].HandleInput(inputData))
                    {
                        if (inputData.IsHeld)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool HandleInput(InputData inputData)
        {
            // Input is offered to child widgets only while at least one toast is visible.
            return showingToasts.Count > 0 && HandleChildrenInput(inputData);
        }

        public int GetInputOrder()
        {
            return int.MaxValue - 1000;
        }
    }
}
