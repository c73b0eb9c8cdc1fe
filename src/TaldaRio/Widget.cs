/*
 * Adds touch handling to a scene node. A widget hit-tests each touch against its bounds or its 2D
 * collider and offers the touch to child input handlers first. It then turns the touch into began,
 * moved, long-press and ended calls that subclasses override. Children are sorted by descending
 * input order, and the sorted list is reused while the same set of children is present. The static
 * WidgetContainer.breakInputChain flag, set by BreakInputChain, stops widgets from accepting input
 * and makes HandleInput report the event as consumed. IsTouching links the phases and decides
 * whether later moves and releases reach this widget.
 */
namespace TaldaRio
{
    using Events;
    using Extensions;
    using Helpers.CrossPlatform;
    using UI;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class Widget : Node, UI.UITypes.IInputHandler
    {
        [Header("Widget: Bounds")]
        public bool UseMaxBounds;
        public bool UseColliderIfExists;
        public bool InitialIgnoreBounds;
        [Header("Widget: Bounds Advanced"), Tooltip("If TRUE the widget contains check will be true even if it's not visible. Use with care!")]
        public bool ContainsEvenIfNotVisible;
        [Header("Widget: Touch")]
        public bool MoveEventInside;
        public bool PropagateTouch;
        [Tooltip("If TRUE we will pass through input even if we can not handle it out selfs")]
        public bool PropagateTouchPassThrough;
        [Tooltip("Always capture input even if the chain is broken by any of our children")]
        public bool AlwaysCaptureInput;
        /// <summary>
        /// When false, CanHandleInput always fails, yet a widget that is already touching still
        /// receives moves and the release.
        /// </summary>
        public bool HasInput = true;
        /// <summary>
        /// Factor passed to GetScaledBounds or GetScaledMaxBounds when hit-testing; it is not used
        /// when the collider test applies.
        /// </summary>
        public float ScaleBounds = 1f;

        public bool IsTouching { get; protected set; }

        protected virtual bool ShowWidgetInfoOnLongPress()
        {
            return AdminGameMenu.ShowWidgetInfoOnLongPress();
        }

        private void ShowWidgetInfoDialog()
        {
            // The dialog title is the GameObject name; choosing the right button shares the same
            // path text.
            ShowDialog(this.name, $"Path: '{this.GetGameObjectPath()}'", new Action<PopupGeneric.ResultCode>((result) => {
                if (result == PopupGeneric.ResultCode.Right)
                {
                    PersistentSingleton<PriroVio.PSPluginController, ShowInHierarchy>.Instance.ShareController.Share($"Path: '{this.GetGameObjectPath()}'", string.Empty, string.Empty, string.Empty, string.Empty);
                }
            }), false, false, null, "Share", null, true, null);
        }

        protected void BreakInputChain()
        {
            WidgetContainer.breakInputChain = true;
        }

        public virtual int GetInputOrder()
        {
            return this.GetLowestSortingOrderInChildren();
        }

        public virtual List<UITypes.IInputHandler> GetInputWidgetList()
        {
            // The list is rebuilt on every call, but it is kept only when the check below decides
            // to replace the cached sort.
            var inputProcessors = Widget.GetAllChildrenInputProcessors(gameObject);
            var hash = inputProcessors.GetOrderIndependentHashCode();
            // The hash ignores order, so the cached sort is reused while the same handlers are
            // present, even if their input orders change. ClearInputCaches forces a re-sort, and
            // the count check catches lists of different length that hash the same.
            if (WidgetContainer.ClearInputCaches || !lastInputListHash.HasValue || lastInputListHash.Value != hash || sortedInputList.Count != inputProcessors.Count) {
                lastInputListHash = hash;
                inputProcessors.Sort(widgetInputSorter);
                sortedInputList = inputProcessors;
            }
            return sortedInputList;
        }

        private int? lastInputListHash;
        private List<UITypes.IInputHandler> sortedInputList = new List<UITypes.IInputHandler>();

        public class WidgetInputSorter : IComparer<UITypes.IInputHandler>
        {
            public int Compare(UITypes.IInputHandler a, UITypes.IInputHandler b)
            {
                // b is compared with a, so higher input orders sort first; for example, handlers
                // with orders 3 and 7 are tried 7 first.
                return b.GetInputOrder().CompareTo(a.GetInputOrder());
            }
        }

        public static WidgetInputSorter widgetInputSorter = new WidgetInputSorter();

        public virtual bool HandleChildrenInput(UITypes.InputData inputData)
        {
            try {
                // Each PushInputEvent here whose last argument is true is matched by one
                // PopIndent, either in a finally block or just before the early return.
                WidgetContainer.PushInputEvent(this, "HandleChildrenInput", inputData, true);

                var inputWidgets = GetInputWidgetList();
                if (inputWidgets != null && inputWidgets.Count > 0) {
                    for (int i = 0, m = inputWidgets.Count; i < m; ++i) {
                        try {
                            WidgetContainer.PushInputEvent(inputWidgets[i], "HandleInput", inputData, true);
                            if (inputWidgets[i].HandleInput(inputData)) {
                                // Only a held touch stops the loop; a release is offered to every
                                // child even after one reports it handled, so each child can end
                                // its own touch.
                                if (inputData.IsHeld) {
                                    WidgetContainer.PushInputEvent(inputWidgets[i], "Consumed", null, true);
                                    WidgetContainer.PopIndent();
                                    return true;
                                }
                            }
                        }
                        finally {
                            WidgetContainer.PopIndent();
                        }
                    }
                }
                return false;
            }
            finally {
                WidgetContainer.PopIndent();
            }
        }

        public virtual bool CanHandleInput(UITypes.InputData inputData)
        {
            // Fails when input is off, when the chain is broken, or when the touch lies outside
            // the widget; the reason is logged only when input tracking is on.
            var ret = HasInput && !WidgetContainer.breakInputChain && ContainsPoint(inputData.TouchPos);
            if (!ret && WidgetContainer.TrackInputStack) {
                WidgetContainer.PushInputEvent(this, $"CanHandleInput false => HasInput:{HasInput}, WidgetContainer.breakInputChain:{WidgetContainer.breakInputChain}, ContainsPoint:{ContainsPoint(inputData.TouchPos)}", inputData, false);
            }
            return ret;
        }

        public virtual bool HandleInput(UITypes.InputData inputData)
        {
            bool consumed = false;
            if (inputData.IsHeld) {
                if (CanHandleInput(inputData)) {
                    // Children are tried first when PropagateTouch is set; with
                    // AlwaysCaptureInput, this widget still reacts after a child has consumed the
                    // touch.
                    consumed = ShouldPropagateTouch() && HandleChildrenInput(inputData);
                    if (!consumed || AlwaysCaptureInput) {
                        // Only one phase runs per event, in this priority: down, then move inside,
                        // then long press; with MoveEventInside set, a touching widget never
                        // reaches the long-press branch.
                        if (inputData.IsDown) {
                            OnTouchBegan(inputData);
                        }
                        else if (IsTouching && MoveEventInside) {
                            OnTouchMoved(inputData);
                        }
                        else if (IsTouching && inputData.IsLongPress) {
                            // Showing the dialog always drops the touch, while OnTouchLongPress
                            // drops it only when it returns true; a dropped touch gets no
                            // OnTouchEnded.
                            if (ShowWidgetInfoOnLongPress()) {
                                ShowWidgetInfoDialog();
                                UnTouch();
                            }
                            else {
                                if (this.OnTouchLongPress(inputData)) {
                                    UnTouch();
                                }
                            }
                        }
                    }
                }
                else {
                    // A touch that began here and moved outside keeps receiving moved calls, so a
                    // drag continues past the bounds.
                    if (IsTouching) {
                        OnTouchMoved(inputData);
                    }
                    else {
                        // Outside the bounds, children are tried only when
                        // PropagateTouchPassThrough is set, so a child whose area lies outside
                        // this widget can still receive the touch.
                        if (ShouldPropagateTouchPassThrough()) {
                            consumed = HandleChildrenInput(inputData);
                        }
                    }
                }
            }
            else if (inputData.IsUp) {
                // Releases go to the children unconditionally and their result is ignored, so
                // consumed stays false for an up event.
                HandleChildrenInput(inputData);
                if (IsTouching) {
                    OnTouchEnded(inputData);
                }
            }
            // A broken chain counts as consumed, so HandleChildrenInput in the parent stops
            // offering a held touch to later siblings.
            return consumed || WidgetContainer.breakInputChain;
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Applied only when the flag is true, which leaves the current bounds setting
            // unchanged otherwise.
            if (InitialIgnoreBounds)
                IgnoreBounds(InitialIgnoreBounds);
            GlobalEventManager.TriggerEventConditional<UI.Events.OnWidgetAwakeEvent>(() => {
                return new UI.Events.OnWidgetAwakeEvent(this);
			});
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        public void IgnoreBounds(bool ignore)
        {
            this.SetIgnoreBounds(ignore);
        }

        public virtual Bounds GetBounds()
        {
            return gameObject.GetBounds();
        }
        
        public virtual Bounds GetMaxBounds(string[] ignore = null)
        {
            return gameObject.GetMaxBounds(ignore);
        }

        public bool Intersects(Widget other)
        {
            return GetBounds().Intersects(other.GetBounds());
        }

        public bool ContainsOther(Widget other)
        {
            return GetBounds().ContainsOther2D(other.GetBounds());
        }

        /// <summary>
        /// Tests the unscaled max bounds and ignores visibility, the collider and ScaleBounds, so
        /// its result can differ from ContainsPoint.
        /// </summary>
        [Obsolete("Contains(Vector2 point) is deprecated, please use ContainsPoint(Vector2 point) instead.")]
        public bool Contains(Vector2 point)
        {
            return GetMaxBounds().Contains2D(point);
        }

        public bool IsNear(Widget other, float threshold)
        {
            // Compares squared 3D distances, so no square root is needed; with threshold 2,
            // widgets less than 2 units apart give sqrMagnitude under 4.
            return (other.transform.position - transform.position).sqrMagnitude < threshold * threshold;
        }

        public float SqrtDistTo(Vector2 point)
        {
            // Returns the squared 2D distance, dropping z from this widget's position.
            return (point - (Vector2)transform.position).sqrMagnitude;
        }

        public float SqrtDistTo(Widget other)
        {
            return ((Vector2)(other.transform.position - transform.position)).sqrMagnitude;
        }

        public virtual void OnTouchBegan(UITypes.InputData input)
        {
            WidgetContainer.PushInputEvent(this, "OnTouchBegan", null, false);
            IsTouching = true;
        }

        public virtual void OnTouchMoved(UITypes.InputData input)
        {
            WidgetContainer.PushInputEvent(this, "OnTouchMoved", null, false);
        }

        public virtual bool OnTouchLongPress(UITypes.InputData input)
        {
            WidgetContainer.PushInputEvent(this, "OnLongPress", null, false);
            return false;
        }

        public virtual void OnTouchEnded(UITypes.InputData input)
        {
            WidgetContainer.PushInputEvent(this, "OnTouchEnded", null, false);
            IsTouching = false;
        }

        public virtual void UnTouch()
        {
            WidgetContainer.PushInputEvent(this, "UnTouch", null, false);
            IsTouching = false;
        }

        protected virtual bool CheckContainsPoint(Vector2 point) {
            // An invisible widget contains no point unless ContainsEvenIfNotVisible is set, so
            // hidden widgets do not take touches.
            if (!ContainsEvenIfNotVisible && !this.IsVisible()) {
                return false;
            }
            // A Collider2D replaces the bounds test only when UseColliderIfExists is set and a
            // collider is present.
            if (UseColliderIfExists && (GetComponent<Collider2D>() != null)) {
                return this.GetComponent<Collider2D>().OverlapPoint(point);
            }
            return UseMaxBounds ? this.GetScaledMaxBounds(ScaleBounds).Contains2D(point) : this.GetScaledBounds(ScaleBounds).Contains2D(point);
        }
        public virtual bool ContainsPoint(Vector2 point)
        {
            return CheckContainsPoint(point);
        }

        public virtual bool ShouldPropagateTouch()
        {
            return PropagateTouch && !WidgetContainer.breakInputChain;
        }

        public virtual bool ShouldPropagateTouchPassThrough() {
            return PropagateTouchPassThrough && !WidgetContainer.breakInputChain;
        }

        public virtual bool CheckInputs()
        {
            // GetComponentsInParent covers this GameObject and its ancestors; the search ends at
            // the first container that reports true.
            var wcs = GetComponentsInParent<WidgetContainer>();
            foreach (var wc in wcs) {
                if (wc.CheckInputs()) {
                    return true;
                }
            }
            return false;
        }

        public void BlockInputMutex()
        {
            // Skipped when there is no current scene.
            if (CurrentScene) {
                CurrentScene.BlockInputMutex();
            }
        }

        public void UnblockInputMutex()
        {
            if (CurrentScene) {
                CurrentScene.UnblockInputMutex();
            }
        }
    }
}
