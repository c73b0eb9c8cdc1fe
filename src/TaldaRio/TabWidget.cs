/*
 * Coordinates a group of child TabButtons so that one tab is current at a time. OnStart
 * initialises every child button with whether it is DefaultTab, then makes DefaultTab current. A
 * checked button calls OnTabButtonSelected, which unchecks the others and hides the current
 * content. It then shows the new content, and finally OnTabChangeCompleted updates CurrentTab and
 * notifies listeners. InTransition rejects new selections until that chain finishes. An optional
 * Diamond object moves to the chosen button's marker.
 */
namespace TaldaRio {
	using UnityEngine;
	using System;
	using TaldaRio.Extensions;

	public class TabWidget : Node {
		
		public enum TabAnimationType
		{
			None,
			Fade,
			MoveHorizontal,
			MoveVertical
		}
		
		public enum TabAnimationDirection
		{
			Left,
			Right,
			Top,
			Bottom
		}

		public delegate void OnTabChangedDelegate(TabButton oldTabButton, TabButton newTabButton);
		/// <summary>
		/// Invoked with the previous tab and the new tab, before CurrentTab is updated.
		/// </summary>
		public OnTabChangedDelegate OnTabChanged;
		public delegate void OnTabPreChangedDelegate(TabButton oldTabButton, TabButton newTabButton);
		public OnTabPreChangedDelegate OnTabPreChanged;

		public TabButton DefaultTab;
		public GameObject Diamond;

		public TabAnimationType AnimationType = TabAnimationType.MoveHorizontal;
		/// <summary>
		/// Clamped to at least zero in OnAwake. Tab buttons use twice this value for their own
		/// move.
		/// </summary>
		public float AnimationTime = 0.125f;
		public TabButton CurrentTab { get; private set; }

		/// <summary>
		/// Set by OnTabButtonSelected and cleared in OnTabChangeCompleted. TabButton.ToggleChecked
		/// also reads it to refuse toggles during a switch.
		/// </summary>
		public bool InTransition;

		protected override void OnAwake()
		{
			base.OnAwake();
			AnimationTime = Mathf.Max(0.0f, AnimationTime);
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Initialize buttons
            TabButton[] tabs = GetComponentsInChildren<TabButton>();
            for (int i = 0; i < tabs.Length; ++i)
            {
                // Buttons are initialised before CurrentTab is assigned.
                tabs[i].Init(this, tabs[i].Equals(DefaultTab));
            }

			CurrentTab = DefaultTab;
		}

		protected override void OnDie()
		{
			base.OnDie();
		}

        private void OnTabChangeCompleted(TabButton newTabButton)
        {
            if (OnTabChanged != null)
            {
                OnTabChanged(CurrentTab, newTabButton);
            }

            // On the first switch CurrentTab may be null, so DefaultTab stands in as the tab being
            // left.
            var lastTabButton = CurrentTab ?? DefaultTab;
            CurrentTab = newTabButton;

			InTransition = false;
			// The old content is told it is inactive before the new content is told it is active.
			lastTabButton.Content.OnTabChangedCompleted(false);
			CurrentTab.Content.OnTabChangedCompleted(true);
        }

        private void TryMoveDiamond(TabButton newTabButton)
        {
            if (Diamond == null || newTabButton == null || newTabButton.VirtualDiamondPosition == null)
            {
                return;
            }

            var node = Diamond.GetOrAddComponent<Node>();
            // The diamond moves in 0.125 seconds, independent of AnimationTime. The end callback
            // snaps it to the exact marker position.
            var action = NodeActionMoveTo.Create(0.125f, newTabButton.VirtualDiamondPosition.position, true, Interpolator.FadeInst).OnEnd(a =>
            {
                node.transform.position = newTabButton.VirtualDiamondPosition.position;
            });
            node.RunAction(action);
        }

        /// <summary>
        /// Ignores a selection while a switch is running, a null button, or the tab that is already
        /// current. Otherwise it locks the widget until the hide and show chain completes.
        /// </summary>
        public void OnTabButtonSelected(TabButton tabButton)
		{
			if (InTransition || tabButton == null || tabButton.Equals(CurrentTab))
			{
				return;
			}

			InTransition = true;

			// Uncheck all buttons
            TabButton[] tabs = GetComponentsInChildren<TabButton>();
            foreach (var b in tabs)
            {
                if (!b.Equals(tabButton))
                {
                    b.SetChecked(false);
                }
            }

			if (CurrentTab == null)
			{
				var dir = GetDirection(null, tabButton);
                tabButton.ShowTabContent(() => OnTabChangeCompleted(tabButton), dir);
			}
			else
			{
				var dir = GetDirection(CurrentTab, tabButton);
				// Hide, then show, both with the same direction, so the old content leaves on one
				// side and the new content enters from the other.
				CurrentTab.HideTabContent(() => tabButton.ShowTabContent(() => OnTabChangeCompleted(tabButton), dir), dir);
			}

			TryMoveDiamond(tabButton);
		}

		/// <summary>
		/// Picks the slide direction from the old tab a to the new tab b. Horizontally the result
		/// is Left when b lies to the right of a; for example, with centre x values 100 and 300,
		/// the result is Left, so the old content exits left and the new content enters from the
		/// right. Vertically the result is Top when a lies above b. Fade always gets Left, which
		/// the fade path ignores.
		/// </summary>
		private TabAnimationDirection GetDirection(TabButton a, TabButton b)
		{
			if (AnimationType == TabAnimationType.Fade)
			{
				return TabAnimationDirection.Left;
			}

			if (a == null)
			{
				// With no previous tab, the default is Left for horizontal slides and Top
				// otherwise.
				return (AnimationType == TabAnimationType.MoveHorizontal) ? TabAnimationDirection.Left : TabAnimationDirection.Top;
			}

			var aBounds = a.GetMaxBounds(null);
			var bBounds = b.GetMaxBounds(null);

            if (AnimationType == TabAnimationType.MoveHorizontal)
			{

                return (aBounds.center.x < bBounds.center.x) ? TabAnimationDirection.Left : TabAnimationDirection.Right;
			}
			else
			{

                return (aBounds.center.y > bBounds.center.y) ? TabAnimationDirection.Top : TabAnimationDirection.Bottom;
			}
		}
	}
}
