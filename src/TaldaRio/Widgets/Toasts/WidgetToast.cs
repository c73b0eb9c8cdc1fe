using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using static TaldaRio.UI.UITypes;
using TaldaRio.Widgets.Toasts;
using UnityEngine;

namespace TaldaRio.Widgets.Toasts
{
    /// <see cref="ToastData"/>
    /// <see cref="ToastLayout"/>
    /// <see cref="ToastManager"/>
    public class WidgetToast : Widget
    {
        /// <summary>
        /// Set by InitData; OnTouchEnded and ManualClose read its runtime type and its
        /// OnManualDismiss, so both assume InitData ran first.
        /// </summary>
        public ToastData Data { get; set; }    //This is the toast data. it is needed to initialize the toast.
        
        private ToastLayout layout;  //This is the toast layout.
        private Button button;  //This is the toast button.
        private Button extraButton;  //This is the toast extra button.

        /// <summary>
        /// Touches are ignored unless this is set, so only the toast flagged last in the queue
        /// reacts to input.
        /// </summary>
        public bool Last { get; set; }  //This is a flag that indicates if the toast is the last one in the queue.

        public int Position { get; set; }  //This is the spawn position of the toast.

        public float ShowTime { get; set; }  //This is the time when the toast is shown.

        public delegate void OnManualDismissDelegate(WidgetToast toast);
        public OnManualDismissDelegate OnManualDismiss;  //This is the delegate for the manual dismiss event.

        /// <summary>
        /// This method sets the sorting order of the toast.
        /// </summary>
        public void SetSortingOrder(int toastOrder)
        {
            // The order is first normalised to 1 and then raised by toastOrder * 10, so toast 2
            // ends at 21 whatever it held before.
            ResetSortingOrder();
            // The step of 10 per toast leaves room for the child renderers of one toast to keep
            // their relative order below the next toast.
            this.IncSortingOrderRecursively(toastOrder * 10);
        }

        /// <summary>
        /// This method increases the sorting order of the toast.
        /// </summary>
        public void IncreaseSortingOrder()
        {
            // Raises the toast by one toast step (10), the same spacing SetSortingOrder uses.
            this.IncSortingOrderRecursively(10);
        }

        /// <summary>
        /// This method resets the sorting order of the toast.
        /// </summary>
        public void ResetSortingOrder()
        {
            // The delta brings the root back to order 1, for example from 31 by -30; children move
            // by the same delta, so their offsets are kept.
            int delta = 1 - this.GetSortingOrder();
            this.IncSortingOrderRecursively(delta);
        }

        /// <summary>
        /// This method initializes the toast.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="data"></param>
        public void InitData<T>(ToastManager manager, T data) where T : ToastData
        {
            Data = data;  //Data init.

            // The match is on the exact type, so a subclass of these data types matches none of
            // the branches and layout stays unset.
            if (Data.GetType() == typeof(AchievementToastData))  //Achievement toast.
            {
                button = GetChildButton("ButtonShare");
                layout = new AchievementLayout(this);
            }
            else if (Data.GetType() == typeof(FriendToastData))  //Friend toast.
            {
                button = GetChildButton("ButtonProfile");
                layout = new FriendLayout(this);
            }
            else if (Data.GetType() == typeof(DecisionToastData))  //Decision toast.
            {
                button = GetChildButton("ButtonAccept");
                extraButton = GetChildButton("ButtonCancel");
                layout = new DecisionLayout(this);
            }
            else if (Data.GetType() == typeof(MessageToastData))  //Message toast.
            {
                // Message toasts get no button, so a touch on one only dismisses it.
                layout = new MessageLayout(this);
            }

            // Throws if Data matched none of the types above, because layout is then null.
            layout.Init();

            if (Data.OnManualDismiss != null)
            {
                // The data callback is chained onto the delegate, and it is removed again after
                // the dismiss fires.
                OnManualDismiss += Data.OnManualDismiss;
            }
        }

        /// <summary>
        /// This method is called when the toast is dismissed manually.
        /// It performs actions based on the touch position and interacts with the toast's button and OnManualDismiss property if they are not null.
        /// </summary>
        /// <param name="touchPos">The position of the touch input.</param>
        /// <remarks>
        /// If the toast is not the last one in the queue, this method will return early without performing any actions.
        /// This method checks if the button is not null and if the touch position coincides with the button's bounds.
        /// It also checks if the extra button is not null and if the touch position coincides with the extra button's bounds.
        /// Finally, it invokes the OnManualDismiss delegate.
        /// </remarks>
        private void ManualClose(Vector2 touchPos)
        {
            // Toasts below the last one in the queue ignore manual closing.
            if (!Last) return;

            if (button != null && button.ContainsPoint(touchPos))
                button.OnTouched(button);

            if (extraButton != null && extraButton.ContainsPoint(touchPos))
                extraButton.OnTouched(extraButton);

            // Throws if no handler is attached, since OnManualDismiss is only set from the data or
            // from outside.
            OnManualDismiss(this);

            if (Data.OnManualDismiss != null)
            {
                OnManualDismiss -= Data.OnManualDismiss;
            }
        }

        private bool IsClickable()
        {
            // Touches are blocked while no scene is active, while a game scene is in manual-absent
            // mode or waiting for users, while a loading popup is open, or during travel.
            if (CurrentScene == null)
                return false;

            var gs = CurrentScene as GameScene;
            if (gs)
            {
                if (gs.ManualAbsentActive || gs.IsWaitingForUsers)
                    return false;
            }

            if (CurrentScene != null && CurrentScene.IsLoadingPopupOpen)
            {
                return false;
            }

            if (Traveler.IsTraveling)
                return false;

            return true;
        }

        /// <summary>
        /// This method returns the input widget list.
        /// </summary>
        public override List<IInputHandler> GetInputWidgetList()
        {
            // A null list means the toast exposes no child input handlers; its buttons are
            // hit-tested by hand in OnTouchEnded.
            return null;
        }

        /// <summary>
        /// This method is called when the touch begins.
        /// </summary>
        public override void OnTouchBegan(InputData input)
        {
            base.OnTouchBegan(input);  //Base call.

            // Keeps the touch from reaching widgets under the toast.
            BreakInputChain();  //Break the input chain.
        }

        /// <summary>
        /// This method is called when the touch ends.
        /// </summary>
        public override void OnTouchEnded(InputData input)
        {
            base.OnTouchEnded(input);
            if (IsClickable())
            {
                // Only the toast flagged last acts on a touch.
                if (!Last) return;

                if (Data.GetType() == typeof(DecisionToastData))  //Decision toast.
                {
                    if (button != null && button.ContainsPoint(input.TouchPos))
                    {
                        // Accepting needs at least twice the room bet in coins. For example, a bet
                        // of 500 needs 1000 coins.
                        long roomCoins = gameClient.GetRoomBetCoins();                   
                        if (gameClient.Player.UserVariables.Coins < roomCoins *2)
                        {
                            // With too few coins the toast is not dismissed; the campaign decision
                            // point fires instead.
                            CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.NO_COINS,null,null);
                        }
                        else
                        {
                            button.OnTouched(button);
                            OnManualDismiss(this);
                            
                            if (Data.OnManualDismiss != null)
                            {
                                OnManualDismiss -= Data.OnManualDismiss;
                            }
                        }
                    }
                    else if (extraButton != null && extraButton.ContainsPoint(input.TouchPos))
                    {
                        extraButton.OnTouched(extraButton);
                        OnManualDismiss(this);
                        if (Data.OnManualDismiss != null)
                            OnManualDismiss -= Data.OnManualDismiss;
                    }
                }
                else
                {
                    if (button != null && button.ContainsPoint(input.TouchPos))
                        button.OnTouched(button);
                    if (extraButton != null && extraButton.ContainsPoint(input.TouchPos))
                        extraButton.OnTouched(extraButton);

                    OnManualDismiss(this);

                    if (Data.OnManualDismiss != null)
                        OnManualDismiss -= Data.OnManualDismiss;
                }
            }
        }

        /// <summary>
        /// This method moves the toast to the specified position.
        /// </summary>
        /// <param name="toPosition"></param>
        /// <param name="lapse"></param>
        /// <param name="OnFinished"></param>
        public void MoveAction(Vector3 toPosition, float lapse, Action OnFinished = null)
        {
            // The final true and the Exp10Out interpolator are passed straight to
            // NodeActionMoveTo.
            var action = NodeActionMoveTo.Create(lapse, toPosition, true, Interpolator.Exp10Out);
            // The move pauses while the node is frozen instead of running on.
            action.SetPauseOnFreeze(true);
            if (OnFinished != null)
            {
                action.OnFinish(nodeAction =>
                {
                    OnFinished();
                });
            }
            
            // Stops any earlier slide, so a hide started during a show replaces it.
            StopAllActions();
            RunAction(action);
        }//MoveAction

        public void MoveAction(Vector3 fromPosition, Vector3 toPosition, float lapse, Action OnFinished = null)
        {
            // The toast jumps to the start point before the tween begins.
            transform.position = fromPosition;
            MoveAction(toPosition, lapse, OnFinished);
        }

        /// <summary>
        /// This method shows the toast.
        /// </summary>
        /// <param name="toPosition"></param>
        /// <param name="lapse"></param>
        /// <param name="OnFinished"></param>
        public void ShowAction(Vector3 toPosition, float lapse, Action OnFinished = null)
        {
            // Real time is used, so the value does not follow Time.timeScale.
            ShowTime = Time.realtimeSinceStartup;
            // Toasts slide in from 600 units to the right of their slot.
            Vector3 fromPosition = toPosition + new Vector3(600, 0, 0);
            MoveAction(fromPosition, toPosition, lapse, OnFinished);
        }

        /// <summary>
        /// This method hides the toast.
        /// </summary>
        /// <param name="lapse"></param>
        /// <param name="OnFinished"></param>
        public void HideAction(float lapse, Action OnFinished = null)
        {
            // They leave by sliding the same 600 units to the right from where they are now.
            var toPosition = transform.position + new Vector3(600, 0, 0);
            MoveAction(toPosition, lapse, OnFinished);
        }
    }
}//WidgetToast
