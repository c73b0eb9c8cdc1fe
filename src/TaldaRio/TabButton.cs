/*
 * A tab header that works as a checkbox: it moves itself by an offset when checked and plays the
 * show and hide animations of its content panel. The parent TabWidget calls Init to link itself
 * and set the starting state. Checking the button reports to the widget through
 * OnTabButtonSelected. The widget then calls HideTabContent on the previous button and
 * ShowTabContent on this one. Each content animation is a fade or a slide, chosen from the
 * widget's AnimationType and the given direction, and it reports completion through the callback
 * it was passed.
 */
namespace TaldaRio {
	using UnityEngine;
	using TaldaRio.Extensions;

	public class TabButton : CheckBox {

		/// <summary>
		/// When set, StartAnimation raises the sorting order of this button and its children by
		/// OrderIncrementation on check and lowers it by the same amount on uncheck, so a check
		/// followed by an uncheck restores the original order.
		/// </summary>
		public bool changeOrderInLayer;
		public int OrderIncrementation = 1;

		/// <summary>
		/// When set, the button rests at initialPosition while unchecked and at initialPosition +
		/// SelectedOffset while checked.
		/// </summary>
		public bool moveAnimation = true;
		public Vector3 SelectedOffset = new Vector3(0.0f, 10.0f, 0.0f);
		[Header ("TabButton:")]
		public TabContent Content;
		public Transform VirtualDiamondPosition;

		/// <summary>
		/// Parent widget assigned by Init. While it is null, content animations, move animations
		/// and selection notifications are all skipped.
		/// </summary>
		private TabWidget tabWidget;
		
		/// <summary>
		/// Set to true when StartAnimation begins and cleared only by the finish callback of the
		/// move action started there.
		/// </summary>
		public bool InTransition { get; private set; }

		/// <summary>
		/// Local position captured in OnAwake. It is the unchecked rest position, and
		/// SelectedOffset is added to it for the checked pose.
		/// </summary>
		private Vector3 initialPosition;
		/// <summary>
		/// Screen rectangle captured once at awake. Half its width or height is added to the
		/// content's bounds so that slides start or end beyond the visible area.
		/// </summary>
		private Rect screenExtens;

		protected override void OnAwake() 
		{
			base.OnAwake();
			initialPosition = gameObject.transform.localPosition;
			screenExtens = ScreenUtils.GetScreenRect();

            // Content stays inactive until ShowTabContent activates it.
            if (Content != null)
                Content.gameObject.SetActive(false);
		}


		public void Init(TabWidget parentTab, bool isSelected)
		{
			// tabWidget is assigned before the state change so that anything the check triggers
			// can already reach the parent.
			tabWidget = parentTab;
			SetChecked(isSelected, false);
		}
		
		/// <summary>
		/// Activates the content and animates it to Content.InitialPosition, then calls
		/// onAnimationFinished. A slide enters from the side opposite the direction. For example,
		/// with Left, a content width of 300 and a screen width of 800, it starts at
		/// InitialPosition.x + 700 and moves back to InitialPosition. With no tabWidget or no
		/// Content, nothing runs and the callback is not called.
		/// </summary>
		public void ShowTabContent(System.Action onAnimationFinished, TabWidget.TabAnimationDirection direction)
		{
			if (tabWidget != null && Content != null)
			{
                Content.gameObject.SetActive(true);

                // The slide distance is this bounds size plus half the screen extent along the
                // axis of motion.
                var bounds = Content.GetMaxBounds();

				switch(tabWidget.AnimationType)
				{
				case TabWidget.TabAnimationType.Fade:
                    // A fade-in starts fully transparent at the rest position, so an earlier slide
                    // offset does not carry over.
                    Content.SetOpacity(0.0f);
                    Content.gameObject.transform.localPosition = Content.InitialPosition;
					Content.RunAction(NodeActionFadeIn.Create(tabWidget.AnimationTime).OnFinish(a => OnShowFinished(onAnimationFinished)));
					break;
				case TabWidget.TabAnimationType.MoveHorizontal:
					switch(direction)
					{
						case TabWidget.TabAnimationDirection.Left:
                            Content.gameObject.transform.localPosition = Content.InitialPosition + new Vector2(bounds.size.x + screenExtens.width * 0.5f, 0.0f);
					        Content.RunAction(NodeActionMoveTo.Create(tabWidget.AnimationTime, Content.InitialPosition).OnFinish(a => OnShowFinished(onAnimationFinished)));
							break;
						case TabWidget.TabAnimationDirection.Right:
                            Content.gameObject.transform.localPosition = Content.InitialPosition - new Vector2(bounds.size.x + screenExtens.width * 0.5f, 0.0f);
					        Content.RunAction(NodeActionMoveTo.Create(tabWidget.AnimationTime, Content.InitialPosition).OnFinish(a => OnShowFinished(onAnimationFinished)));
							break;
					}
					break;
				case TabWidget.TabAnimationType.MoveVertical:
					switch(direction)
					{
						case TabWidget.TabAnimationDirection.Top:
                            Content.gameObject.transform.localPosition = Content.InitialPosition + new Vector2(0.0f, bounds.size.y + screenExtens.height * 0.5f);
					        Content.RunAction(NodeActionMoveTo.Create(tabWidget.AnimationTime, Content.InitialPosition).OnFinish(a => OnShowFinished(onAnimationFinished)));
							break;
						case TabWidget.TabAnimationDirection.Bottom:
                            Content.gameObject.transform.localPosition = Content.InitialPosition - new Vector2(0.0f, bounds.size.y + screenExtens.height * 0.5f);
					        Content.RunAction(NodeActionMoveTo.Create(tabWidget.AnimationTime, Content.InitialPosition).OnFinish(a => OnShowFinished(onAnimationFinished)));
							break;
					}
					break;
				// With AnimationType None, the show completes immediately and the content's
				// position is not changed.
				default:
					OnShowFinished(onAnimationFinished);
					break;
				}
			}
		}
		
		private void OnShowFinished(System.Action onAnimationFinished)
		{
			onAnimationFinished();
		}

		/// <summary>
		/// Mirror of ShowTabContent. A slide moves the content from where it is to a point off
		/// screen on the side of the direction; Left moves it left by the bounds width plus half
		/// the screen width. The incoming tab uses the same direction, so it enters from the
		/// opposite side. The completion path always goes through OnHideFinished.
		/// </summary>
		public void HideTabContent(System.Action onAnimationFinished, TabWidget.TabAnimationDirection direction)
		{
			if (tabWidget != null && Content != null)
			{
                var bounds = Content.GetMaxBounds();

                switch (tabWidget.AnimationType)
				{
				case TabWidget.TabAnimationType.Fade:
                    // Opacity is forced to 1 first so the fade-out starts fully visible.
                    Content.SetOpacity(1.0f);
                    Content.gameObject.transform.localPosition = Content.InitialPosition;
					Content.RunAction(NodeActionFadeOut.Create(tabWidget.AnimationTime).OnFinish(a => OnHideFinished(onAnimationFinished)));
					break;
				case TabWidget.TabAnimationType.MoveHorizontal:
					switch(direction)
					{
						case TabWidget.TabAnimationDirection.Left:
                            Content.RunAction(NodeActionMoveTo.Create(tabWidget.AnimationTime, Content.InitialPosition - new Vector2(bounds.size.x + screenExtens.width * 0.5f, 0.0f)).OnFinish(a => OnHideFinished(onAnimationFinished)));
							break;
						case TabWidget.TabAnimationDirection.Right:
                            Content.RunAction(NodeActionMoveTo.Create(tabWidget.AnimationTime, Content.InitialPosition + new Vector2(bounds.size.x + screenExtens.width * 0.5f, 0.0f)).OnFinish(a => OnHideFinished(onAnimationFinished)));
							break;
					}
					break;
				case TabWidget.TabAnimationType.MoveVertical:
					switch(direction)
					{
						case TabWidget.TabAnimationDirection.Top:
                            Content.RunAction(NodeActionMoveTo.Create(tabWidget.AnimationTime, Content.InitialPosition + new Vector2(0.0f, bounds.size.y + screenExtens.height * 0.5f)).OnFinish(a => OnHideFinished(onAnimationFinished)));
							break;
						case TabWidget.TabAnimationDirection.Bottom:
                            Content.RunAction(NodeActionMoveTo.Create(tabWidget.AnimationTime, Content.InitialPosition - new Vector2(0.0f, bounds.size.y + screenExtens.height * 0.5f)).OnFinish(a => OnHideFinished(onAnimationFinished)));
							break;
					}
					break;
				default:
					OnHideFinished(onAnimationFinished);
					break;
				}
			}
		}
		
		/// <summary>
		/// The content is deactivated before the callback runs, so it is already inactive when the
		/// widget's chained ShowTabContent on the next tab starts.
		/// </summary>
		private void OnHideFinished(System.Action onAnimationFinished)
		{
			Content.gameObject.SetActive(false);
			onAnimationFinished();
		}

		/// <summary>
		/// After the base check, an animated call moves the button to its selected pose. A
		/// non-animated call snaps it there, provided moveAnimation is set. The widget is then
		/// notified, and it ignores the notification when this tab is already current or a switch
		/// is running.
		/// </summary>
		public override void Check(bool bAnimate = true)
		{
			base.Check(bAnimate);

			if (bAnimate)
			{
				StartAnimation();
			}
			else if (moveAnimation)
			{
				gameObject.transform.localPosition = initialPosition + SelectedOffset;
			}

			if (tabWidget != null)
			{
				tabWidget.OnTabButtonSelected(this);
			}
		}

		/// <summary>
		/// Only the animated path moves the button back. With bAnimate false, its position is left
		/// unchanged.
		/// </summary>
		public override void Uncheck(bool bAnimate = true)
		{
			base.Uncheck(bAnimate);
			
			if (bAnimate)
			{
				StartAnimation();
			}
		}

	    /// <summary>
	    /// Only an unchecked button toggles, and only while the widget is not switching tabs, so
	    /// tapping the selected tab cannot deselect it.
	    /// </summary>
	    public override void ToggleChecked()
	    {
	        if (!Checked && !tabWidget.InTransition)
	        {
                base.ToggleChecked();
	        }
	    }

		private void StartAnimation()
		{
			InTransition = true;

			if (tabWidget != null)
			{
                if (moveAnimation)
                {
                    // The move takes twice the widget's AnimationTime. Checked is read after the
                    // base Check or Uncheck has updated it, so the target is the new state's pose.
                    RunAction(NodeActionMoveTo.Create(tabWidget.AnimationTime * 2, initialPosition + (!Checked ? Vector3.zero : SelectedOffset)).OnFinish(a => InTransition = false));
                }

				if (changeOrderInLayer)
				{
					this.IncSortingOrderRecursively(Checked ? OrderIncrementation : -OrderIncrementation);
				}
			}
		}
	}
}
