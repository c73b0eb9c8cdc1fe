/*
 * Routes touch and mouse input to UI widgets, one container at a time. Open containers are kept in
 * a static list sorted by AlwaysOnTop and then by sort order. Each frame a container checks that
 * nothing blocks input and that no input-eating container sits above it. It then builds one
 * InputData for the frame, tracking long presses. The input goes to its sorted child handlers, and
 * then to its own touch callbacks if no child consumed it. When the UITrackInput log category is
 * on, a static stack records each dispatch step with indentation and logs it at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using TaldaRio.Extensions;
using TaldaRio.Events;
using TaldaRio.Profiling;
using TaldaRio.UI.Events;
using static TaldaRio.UI.UITypes;
using UnityEngine;
using Input = UnityEngine.Input;

namespace TaldaRio
{
    public class WidgetContainer : Node
    {
        /// <summary>
        /// Higher orders sort later in the open-container list, and CheckInputs treats later
        /// entries as above earlier ones.
        /// </summary>
        public const int CONTAINER_ODER_DEFAULT = 0;
        public const int CONTAINER_ODER_CHAT = 10;

        /// <summary>
        /// Static, so every GenerateInputData call from any container advances it. -1 means a long
        /// press already fired during the current hold.
        /// </summary>
        private static float longPressTimer = 0f;
        public const float LONG_PRESS_THRESHOLD = 0.5f;
        
        public bool AlwaysOnTop;

        [Header("WidgetContainer: Container behaviour")]
        public bool EatInput = true;
        [HideInInspector]
        public bool AlwaysCaptureInput; 
        [HideInInspector]
        public static bool breakInputChain;
        [HideInInspector]
        public static bool ClearInputCaches;

        static ContainerSorter containerSorter = new ContainerSorter();
        private class ContainerSorter : IComparer<WidgetContainer>
        {
            /// <summary>
            /// AlwaysOnTop containers sort after all others. Within the same group, the order runs
            /// ascending by GetContainerSortingOrder. A null entry sorts before a non-null one.
            /// </summary>
            public int Compare(WidgetContainer a, WidgetContainer b)
            {
                if (a == null || b == null) return a != null ? 1 : -1;
                if (a.AlwaysOnTop == b.AlwaysOnTop)
                    return a.GetContainerSortingOrder().CompareTo(b.GetContainerSortingOrder());
                return a.AlwaysOnTop && !b.AlwaysOnTop ? 1 : -1;
            }
        }
        
        public static bool InputBlocked
        {
            get
            {
                // Input counts as blocked with no current scene, with a scene that blocks input,
                // or with a scene that is not ready.
                return
                    CurrentScene == null ||
                    CurrentScene.IsInputBlocked ||
                    !CurrentScene.IsSceneReady;
            }
        }

        public virtual int GetContainerSortingOrder()
        {
            return CONTAINER_ODER_DEFAULT;
        }

        public static void SortContainers()
        {
            openWidgetContainers.Sort(containerSorter);
        }

        /// <summary>
        /// Enabling adds this container to the open list once, and disabling removes it. The list
        /// is re-sorted only when that add or remove reports a change, but the sorting order is
        /// refreshed either way.
        /// </summary>
        public void EnableInput(bool enable = true)
        {
            bool sortRequired = false;
            if (enable)
            {
                sortRequired = openWidgetContainers.AddUnique(this);
            }
            else
            {
                sortRequired = openWidgetContainers.Remove(this);
            } 
            UpdateSortingOrder();
            if (sortRequired)
            {
                SortContainers();
            }
        }

        // CheckInputs:  
        // - Determine whether this container is valid to pass input
        // - Block input depending on level of nesting
        public virtual bool CheckInputs()
        {
            // The admin menu and a native dialog block input even for containers with
            // AlwaysCaptureInput.
            if (AdminMenu.IsShowing() || UI.Native.NativeDialog.IsShowing)
            {
                return false;
            }

            if (!AlwaysCaptureInput)
            {
                if (InputBlocked)
                {
                    PSLog.L(CommonLogCategories.UITrackInput, true).Invoke(PSLog.Format("InputBlocked by Scene"));
                    return false;
                }

                if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.BlockInputForAd)
                {
                    PSLog.L(CommonLogCategories.UITrackInput, true).Invoke(PSLog.Format("InputBlocked by Ad"));
                    return false;
                }

                if (Traveler.IsTraveling)
                {
                    PSLog.L(CommonLogCategories.UITrackInput, true).Invoke(PSLog.Format("InputBlocked by Traveler"));
                    return false;
                }

                if (openWidgetContainers.Count == 0)
                {
                    PSLog.L(CommonLogCategories.UITrackInput, true).Invoke(PSLog.Format("InputBlocked No containers"));
                    return false;
                }

                WidgetContainer c = null;
                // Walks down from the top of the list until it reaches this container. With [A
                // eats, B, C eats], B is blocked by C, while C stops at itself and passes. A
                // container missing from the list is checked against all of them.
                for (var i = openWidgetContainers.Count - 1; i >= 0; i--)
                {
                    c = openWidgetContainers[i];
                    if (this == c) break;
                    if (c.EatInput)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public virtual bool OnBackButtonPressed()
        {
            return false;
        }

        protected override void OnAwake()
        {
            // Registration lets GameController run this container's updates in the order given by
            // GetUpdateOrder.
            base.OnAwake();
            // NOTE: This was added to support UIWidgets updating in a containers order.
            // UpdateCallbackPriority is used by the GameController to call custom updates at various
            // points during the update loop. This case is to update the input processors 
            // according to how the container will sort them as multiple containers 
            // can be processing inputs simultaneously.
            GameController.RegisterUpdateCallbackPriotity(this);
        }

        public override int GetUpdateOrder()
        {
            return GetContainerSortingOrder();
        }

        // Following callbacks should only be called if this container has input focus
        protected virtual void OnTouchBegan(InputData input)
        {
            // The base touch callbacks only record the event; subclasses override them to react.
            PushInputEvent(this, "OnTouchBegan");
        }

        protected virtual void OnTouchEnded(InputData input)
        {
            PushInputEvent(this, "OnTouchEnded");
        }

        protected virtual void OnTouchMoved(InputData input)
        {
            PushInputEvent(this, "OnTouchMoved");
        }

        protected override void OnUpdate()
        {
			base.OnUpdate();

            if (!CheckInputs())
            {
                return;
            }

			HandleInput();
        }

        protected virtual List<IInputHandler> GetInputWidgetList()
        {
            // Gathers child handlers and then the scene's handlers into a fresh list on every
            // call.
            List<IInputHandler> handlers = GetAllChildrenInputProcessors(gameObject, 1);

            if (CurrentScene != null)
            {
                handlers.AddRange(CurrentScene.GetInputProcessors());
            }

            int hash = handlers.GetOrderIndependentHashCode();

            // The sorted list is rebuilt when caches are flagged, on first use, when the
            // order-independent hash changes, or when the counts differ; otherwise the cached list
            // is returned.
            if (ClearInputCaches || lastInputListHash == null || lastInputListHash != hash || sortedInputList.Count != handlers.Count)
            {
                lastInputListHash = hash;
                handlers.Sort(Widget.widgetInputSorter);

                // The container's own Widget is appended after sorting, so it comes last and sees
                // input only if no child consumed it.
                var ContainerWidget = GetComponent<Widget>();
                if (ContainerWidget != null)
                {
                    handlers.Add(ContainerWidget);
                }

                sortedInputList = handlers;
            }

            return sortedInputList;
        }

        int? lastInputListHash;
        List<IInputHandler> sortedInputList = new List<IInputHandler>();

        // If this returns true, that input will be blocked from other widgets
        protected virtual bool HandleChildrenInput(InputData inputData)
        {
            try
            {
                PushInputEvent(this, "HandleChildrenInput", inputData, true);
                List<IInputHandler> inputItems = GetInputWidgetList();
                if (inputItems != null && inputItems.Count > 0)
                {
                    for (var i = 0; i < inputItems.Count; i++)
                    {
                        try
                        {
                            PushInputEvent(inputItems[i], "HandleInput", inputData, true);
                            // A handler consumes the input only when it returns true while the
                            // input is held. On release every handler gets the up event.
                            if (inputItems[i].HandleInput(inputData) && inputData.IsHeld)
                            {
                                PushInputEvent(inputItems[i], "Consumed", null, true);
                                PopIndent();
                                return true;
                            }
                        }
                        finally
                        {
                            // Balances the indent pushed for this handler, whether the handler
                            // returns or throws.
                            PopIndent();
                        }
                    }
                }
                return false;
            }
            finally
            {
                PopIndent();
            }
        }


        private static InputData GenerateMobileInputData()
        {
            InputData inputData = null;
            // Only the first touch is read. Moved and Canceled phases yield null here, so
            // GenerateInputData falls through to the mouse path.
            if (UnityEngine.Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);

                if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary ||
                    touch.phase == TouchPhase.Ended)
                {
                    inputData = new InputData()
                    {
                        ScreenPos = touch.position,
                        WorldPos = Camera.main.ScreenToWorldPoint(touch.position)
                    };
                    // TouchPos keeps only the x and y of the world position.
                    inputData.TouchPos = new Vector2(inputData.WorldPos.x, inputData.WorldPos.y);
                    inputData.IsHeld = touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary;
                    inputData.IsDown = touch.phase == TouchPhase.Began;
                    inputData.IsUp = touch.phase == TouchPhase.Ended;
                    inputData.touch = touch;
                }
            }

            return inputData;
        }
        private static InputData GenerateDesktopInputData()
        {
            InputData inputData = null;
            bool isHeld = UnityEngine.Input.GetMouseButton(0);
            bool isUp = UnityEngine.Input.GetMouseButtonUp(0);
    
            // Data exists only while the left button is down or on the frame it is released.
            if (isHeld || isUp)
            {
                inputData = new InputData()
                {
                    ScreenPos = (Vector2)UnityEngine.Input.mousePosition,
                    WorldPos = Camera.main.ScreenToWorldPoint(UnityEngine.Input.mousePosition)
                };
                inputData.TouchPos = new Vector2(inputData.WorldPos.x, inputData.WorldPos.y);
                inputData.IsHeld = isHeld;
                inputData.IsDown = UnityEngine.Input.GetMouseButtonDown(0);
                inputData.IsUp = isUp;
            }
            return inputData;
        }

        public static InputData GenerateInputData()
        {
            try
            {
                // Touch data takes precedence, and mouse data is used only when there is no usable
                // touch.
                InputData inputData = GenerateMobileInputData() ?? GenerateDesktopInputData();

                // Counts up smoothDeltaTime while held. With frames of about 0.0167 s, the
                // threshold of 0.5 is crossed on roughly the 30th call. IsLongPress is set true on
                // that call, and the timer then parks at -1 until release or no input resets it to
                // 0.
                if (inputData != null && inputData.IsHeld && longPressTimer >= 0f)
                {
                    longPressTimer += Time.smoothDeltaTime;
                    inputData.IsLongPress = longPressTimer >= LONG_PRESS_THRESHOLD;
                    if (inputData.IsLongPress) longPressTimer = -1f;
                }
                else if (inputData == null || inputData.IsUp)
                {
                    longPressTimer = 0f;
                }

                return inputData;
            }
            catch (Exception e)
            {
                PSLog.E(CommonLogCategories.UI, true).Invoke(PSLog.Format("Failed to generate input data: {0}", e));
                DebugUtils.LogException(e);
                // Resets the long-press timer so a failed frame does not carry a partial count
                // forward.
                longPressTimer = 0f;
                return null;
            }
        }

        public static void PushInputEvent(object sender, string message, InputData data = null, bool indent = false)
        {
            // Records only while tracking is on and InitInputEvents has created the stack.
            if(TrackInputStack && inputStack != null)
            {
                if (indent)
                {
                    // The indent is raised before the frame is built, so the pushed frame is
                    // printed at the deeper level.
                    stackIndent++;
                }
                inputStack.Add(InputFrame.Create(sender, message, data, true));
            }
        }

        public static void PopIndent()
        {
            if (stackIndent > 0 && inputStack != null)
            {
                // Appends a "<-" frame that repeats the text of the last recorded frame, then
                // lowers the indent.
                inputStack.Add(InputFrame.Create(inputStack.GetLastOrDefault(), false));
                stackIndent--;
            }
        }
        private struct InputFrame
        {
            string text;
            string indentStr;
            string frame;

            InputFrame(object sender, string message, InputData data, bool isPush)
            {
                // Indentation is fixed when the frame is built: stackIndent plus one spaces.
                indentStr = " ".Repeat(stackIndent+1);
                Node n = sender as Node;
                // Senders that fail the Node test are written with their own ToString instead of a
                // GameObject path.
                if (n)
                {
                    text = $"{n.GetGameObjectPath()}: {message}{(data == null ? "" : $" ({data})")}";
                }
                else
                {
                    text = $"{sender}: {message}{(data == null ? "" : $" ({data})")}";
                }
                frame = string.Format(isPush ? "{0}-> {1}" : "{0}<- {1}", indentStr, text);
            }

            InputFrame(string text, bool isPush)
            {
                this.text = text;
                indentStr = " ".Repeat(stackIndent+1);
                frame = string.Format(isPush ? "{0}-> {1}" : "{0}<- {1}", indentStr, text);
            }
            
            public override string ToString()
            {
                return frame;
            }


            public static InputFrame Create(object sender, string message, InputData data, bool isPush) => new InputFrame(sender, message, data, isPush);
            public static InputFrame Create(InputFrame sourceFrame, bool isPush) => new InputFrame(sourceFrame.text, isPush);

        }
        public static bool TrackInputStack = false;
        static List<InputFrame> inputStack = null;
        static int stackIndent;
        public void PopInputEvents()
        {
            if (TrackInputStack && inputStack != null)
            {
                // Writes the whole recorded stack as one log message; the stack is cleared by the
                // next InitInputEvents.
                StringBuilder sb = new StringBuilder("\n");
                for (int i = 0; i < inputStack.Count; i++)
                    sb.AppendLine(inputStack[i].ToString());
                PSLog.L(CommonLogCategories.UITrackInput, true).Invoke(PSLog.Format(sb.ToString()));
            }
        }
        public void InitInputEvents()
        {
            if (TrackInputStack)
            {
                // The stack is allocated on first use and reused afterwards.
                inputStack = inputStack ?? new List<InputFrame>();
                inputStack.Clear();
                stackIndent = 0;
            }
        }

        protected virtual void HandleInput()
        {
            InputData inputData = GenerateInputData();
            if (inputData == null || AdminMenu.IsInputBlocked(inputData))
            {
                return;
            }

            void DoHandle()
            {
                // Tracking follows the UITrackInput log category, checked anew on every dispatch.
                TrackInputStack =  PSLog.IsEnabled(CommonLogCategories.UITrackInput);
                InitInputEvents();
                // Both static flags are cleared at the start of each dispatch. A ClearInputCaches
                // set during a dispatch therefore affects only the list rebuilds later in that
                // same dispatch.
                breakInputChain = false;
                ClearInputCaches = false;

                PushInputEvent(this, "HandleInput", inputData);
                if (inputData.IsHeld)
                {
                    if (!HandleChildrenInput(inputData))
                    {
                        // If no child consumed the input, the first held frame goes to
                        // OnTouchBegan and later held frames go to OnTouchMoved.
                        if (inputData.IsDown)
                        {
                            OnTouchBegan(inputData);
                        }
                        else
                        {
                            OnTouchMoved(inputData);
                        }
                    }
                }
                else if (inputData.IsUp)
                {
                    if (!HandleChildrenInput(inputData))
                    {
                        OnTouchEnded(inputData);
                    }
                }
                PopInputEvents();
            }
            // When TriggerEvent returns false, dispatch runs directly. Otherwise it runs only if
            // the event's callback reports the input as valid.
            if(!GlobalEventManager.TriggerEvent(new InputValidateEvent(inputData, (isValid) => { if (isValid) DoHandle(); })))
            {
                DoHandle();
            }
        }

        public void BlockInputMutex()
        {
            // These methods forward to the current scene through Map.
            CurrentScene.Map(scene => scene.BlockInputMutex());
        }

        public void UnblockInputMutex()
        {
            CurrentScene.Map(scene => scene.UnblockInputMutex());
        }

        public void BlockInput()
        {
            // Uses a default block time of 1f.
            BlockInput(1f);
        }

        public virtual void BlockInput(float blockTime)
        {
            CurrentScene.Map( scene => scene.BlockInput (blockTime));
        }
    }
}
