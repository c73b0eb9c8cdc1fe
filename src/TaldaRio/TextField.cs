/*
 * A tappable text input. A touch that begins and ends on it opens the device keyboard through
 * Keyboard.Input and mirrors typed text into the label as it changes. On Done it stores the text
 * and calls OnDoneDelegate; on cancel it clears the field. While the keyboard is open, input is
 * blocked through BlockInputMutex, and the block is released when the keyboard returns or the
 * widget dies. An empty field shows the label's original message and colour. Secure fields show
 * asterisks, and text too long for the label is shortened with an ellipsis.
 */
using System;

namespace TaldaRio {
	using UnityEngine;
	using TaldaRio.Extensions;
	using TaldaRio.UI;

	public class TextField : Widget {

		public tk2dTextMesh Label;
		public Color LabelColor;
		public bool Secure;
		public bool EndEllipsis;
		public System.Action<TextField> OnDoneDelegate;

		/// <summary>
		/// The real input. The label may instead show a placeholder, a masked version or a
		/// shortened version.
		/// </summary>
		string text = string.Empty;
		string originalMsg;
		Color originalColor;

		protected bool selected = false;
		protected bool disabled = false;

		protected bool focus = false;

		/// <summary>
		/// Tracks that BlockUI ran, so that UnblockInputMutex is called at most once per block,
		/// whether the keyboard returns or the widget dies.
		/// </summary>
		private bool inputBlocked = false;

		protected override void OnAwake()
		{
			base.OnAwake();
			GameController.RegisterUpdateCallback(this, false, false);
		}

		protected override void OnStart()
		{
			base.OnStart();

			this.originalMsg = this.Label.text;
			this.originalColor = this.Label.color;
			var group = this.GetComponentInParent<WidgetGroup>();
			if (group != null)
			{
				// Removing the handler before adding it keeps it from being subscribed twice.
				group.OnChildReleased -= OnGroupChildReleased;
				group.OnChildReleased += OnGroupChildReleased;
			}
		}

		/// <summary>
		/// A press scales the field up to 1.1 times. OnTouchMoved undoes this and clears selected,
		/// so a drag never opens the keyboard.
		/// </summary>
		public override void OnTouchBegan(TaldaRio.UI.UITypes.InputData input)
		{
			if (!selected && !disabled)
			{
				base.OnTouchBegan(input);

				this.RunAction(NodeActionScaleTo.Create(0.1f, 1.1f * DefaultScale.x));
				selected = true;
			}
		}

		public override void OnTouchMoved(TaldaRio.UI.UITypes.InputData input)
		{
			if (selected && !disabled)
			{
				base.OnTouchMoved(input);
    
				this.RunAction(NodeActionScaleTo.Create(0.1f, 1f * DefaultScale.x));
				selected = false;
			}
		}

		private void UpdateText(string s)
	    {
			if (this.ValidGameObject())
			{
				text = s;
				// The label text is chosen in this order: the placeholder when empty, one asterisk
				// per character when Secure, the text as is when it fits in maxChars, and
				// otherwise a shortened form. This method is also passed to the keyboard as its
				// live text-change callback.
				this.Label.text = s.Length < 1 ? originalMsg : (Secure ? SecureString(s) : s.Length <= this.Label.maxChars ? s : TooLongStringFeedback(s));
				this.Label.color = originalColor;
			}
	    }

        private void BlockUI()
        {
            inputBlocked = true;
            BlockInputMutex();
        }

        private void UnBlockUI()
        {
            if (inputBlocked)
            {
                inputBlocked = false;
                UnblockInputMutex();
            }
        }

		public override void OnTouchEnded(TaldaRio.UI.UITypes.InputData input)
		{
			if (selected && !disabled)
			{
				base.OnTouchEnded(input);
				this.RunAction(NodeActionScaleTo.Create(0.1f, 1f * DefaultScale.x));
			    
				BlockUI();
				PersistentSingleton<AudioManager, ReuseGameObject>.GetInstance().PlaySound("btn-click", true);
				// The keyboard opens with an empty initial text. Secure fields get the default
				// layout; other fields get the email-address layout.
				Keyboard.Input(string.Empty, (type, text) =>
				{
					if (this.ValidGameObject())
					{
						if (type == Keyboard.KeyboardReturnType.Done)
						{
							UpdateText(text);
							// Typed text is shown in LabelColor, and an empty result returns to
							// the original colour.
							this.Label.color = this.text.Length < 1 ? originalColor : LabelColor;
							this.RunAction(NodeActionScaleTo.Create(0.1f, 1f * DefaultScale.x));
							
							if (OnDoneDelegate != null)
							{
								OnDoneDelegate(this);
							}
						}
						else // Cancel message
						{
							Clear();
						}

						UnBlockUI();
					}
				}, UpdateText, Secure ? TouchScreenKeyboardType.Default : TouchScreenKeyboardType.EmailAddress, false, false, Secure, false);

				// Inside a WidgetGroup, focus is decided by the group's notification through
				// OnGroupChildReleased. Without a group, the field takes focus and enables itself
				// directly.
				WidgetGroup group = GetComponentInParent<WidgetGroup> ();
				if (group != null)
				{
					group.OnChildReleasedNotification (gameObject);
				} 
				else
				{
					focus = true;
					enabled = focus;
				}

				selected = false;
			}
		}

		protected override void OnDie()
		{
			base.OnDie();
			UnBlockUI();

	        var group = this.GetComponentInParent<WidgetGroup>();
            if (group != null)
                group.OnChildReleased -= OnGroupChildReleased;
		}

		public override bool ContainsPoint(Vector2 point) 
		{
			if (disabled)
				return false;

			// Only the first four colliders overlapping the point are examined.
			Collider2D[] cols = new Collider2D[4];
			int count = Physics2D.OverlapPointNonAlloc (point, cols);
			for (int i = 0; i < count; i++) 
			{
				if (GetComponent<Collider2D> () == cols[i])
					return true;
			}

			return false;
		}

		public string GetText() 
		{
			return text;
		}

		/// <summary>
		/// Empty input is ignored, and the text is shown without masking or shortening. text is
		/// read back from the label afterwards.
		/// </summary>
		public void SetText(string s) 
		{
			if (s.Length < 1) 
				return;
			Label.color = LabelColor;
			Label.text = s;
			text = Label.text;
		}

		public void Clear() 
		{
			text = string.Empty;
			Label.text = originalMsg;
			Label.color = originalColor;
		}

		/// <summary>
		/// For example, with maxChars 10 and EndEllipsis set, the first 6 characters plus "... "
		/// make 10 characters. Without EndEllipsis, "  ..." is prefixed to the last 10 characters.
		/// </summary>
		private string TooLongStringFeedback(string str)
		{
			if (EndEllipsis)
			{
				return (str.Substring(0, Label.maxChars - ("...".Length + 1)) + "... ");
			}
			return ("  ..." + str.Substring(str.Length - Label.maxChars));
		}

		private static string SecureString(string str)
		{
			var secure = string.Empty;
			for (int i = 0; i < str.Length; ++i)
			{
				secure += "*";
			}
			return secure;
		}


		/// <summary>
		/// The field keeps focus, and stays enabled, only when the group's last released child is
		/// this field's own GameObject.
		/// </summary>
		public void OnGroupChildReleased(GameObject old, GameObject last) 
		{
			focus = last.Equals (this.gameObject);
			this.enabled = focus;
		}

	}
}
