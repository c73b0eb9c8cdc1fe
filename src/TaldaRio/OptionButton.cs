/*
 * Selector widget that steps through a list of option items with left and right buttons, shows the
 * selected item's label, and reports a submit button press. Selecting runs the validators, then
 * updates the label and navigation buttons, then raises OnChanged. An index that goes past either
 * end is wrapped when Cycle is set, and clamped to the ends otherwise. List edits re-sanitize the
 * index and refresh the label without raising change events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public class OptionButton : Widget
	{
		public delegate void OnItemChangedDelegate( int index, IOptionItem item );
		public delegate bool OnItemValidateChangedDelegate( int index, IOptionItem item );
		public delegate void OnSubmitDelegate( int index, IOptionItem item );

		public interface IOptionItem
		{
			object GetValue();
			string GetLabel();
		}

		public OnItemValidateChangedDelegate OnValidateChanged = null;
		public OnItemChangedDelegate OnChanged = null;
		public OnSubmitDelegate OnSubmit = null;

		public bool Cycle = true;
		public bool EnableOnAwake = true;
		public int DefaultIndex = -1;

		public bool IsEnabled { get; private set; }
		public Button ButtonSubmit { get; private set; }
		public Button ButtonLeft { get; private set; }
		public Button ButtonRight { get; private set; }
		public tk2dTextMesh LabelValue { get; private set; }
		public int SelectedIndex { get; private set; }
		/// <summary>
		/// Null whenever the index is outside the list, such as -1 or an empty list.
		/// </summary>
		public IOptionItem SlelectedItem { get { return SelectedIndex >= 0 && SelectedIndex < options.Count ? options[SelectedIndex] : null; } }

		List<IOptionItem> options = new List<IOptionItem>();

		protected override void OnAwake()
		{
			base.OnAwake();

			PropagateTouch = true;
			PropagateTouchPassThrough = true;

			// Navigation buttons
			ButtonLeft = GetChildButton( "ButtonLeft" ).NullChain( ( b ) =>
			{
				b.OnTouched = ( _ ) => OnLeftButtonClicked();
				return b;
			} );
			ButtonRight = GetChildButton( "ButtonRight" ).NullChain( ( b ) =>
			{
				b.OnTouched = ( _ ) => OnRightButtonClicked();
				return b;
			} );
			ButtonSubmit = GetChildButton( "ButtonSubmit" ).NullChain( ( b ) =>
			{
				b.OnTouched = ( _ ) => OnSumitButtonClicked();
				return b;
			} );

			// Option label
			LabelValue = GetChildLabel( "LabelValue" );

			Enable( EnableOnAwake );

			SelectedIndex = DefaultIndex;

			if( DefaultIndex >= 0 )
			{
				Select( DefaultIndex );
			}
			else
			{
				UpdateOptionButton();
			}
		}

		public virtual void Enable( bool enable )
		{
			IsEnabled = enable;

			if( ButtonLeft != null )
			{
				ButtonLeft.Enable( IsEnabled );
			}

			if( ButtonRight != null )
			{
				ButtonRight.Enable( IsEnabled );
			}

			if( ButtonSubmit != null )
			{
				ButtonSubmit.Enable( IsEnabled );
			}
		}

		public void Add( IOptionItem value, bool select )
		{
			options.Add( value );

			if( select )
			{
				// Selects the item just appended.
				Select( options.Count - 1 );
			}
			else
			{
				UpdateOptionButton();
			}
		}

		public void AddRange( IEnumerable<IOptionItem> values )
		{
			options.AddRange( values );

			UpdateOptionButton();
		}

		public void Clear()
		{
			options.Clear();

			SelectedIndex = -1;
		}

		public bool Contains( IOptionItem value )
		{
			return options.Contains( value );
		}

		public int IndexOf( IOptionItem value )
		{
			return options.IndexOf( value );
		}

		public void Insert( int index, IOptionItem value, bool select )
		{
			options.Insert( index, value );

			if( select )
			{
				// Shifting keeps SelectedIndex on the same item after the insert; with the
				// selection at 2 and an insert at 1, it becomes 3, so Select(1) still sees a
				// change.
				if( index <= SelectedIndex )
				{
					SelectedIndex++;
				}
				Select( index );
			}
			else
			{
				UpdateOptionButton();
			}
		}

		public bool Remove( IOptionItem value )
		{
			bool removed = options.Remove( value );

			if( removed )
			{
				UpdateOptionButton();
			}
			
			return removed;
		}

		public bool RemoveAt( int index )
		{
			if( index >= 0 && index < options.Count )
			{
				options.RemoveAt( index );

				UpdateOptionButton();

				return true;
			}

			return false;
		}

		public void CopyTo( System.Array array, int index )
		{
			( ( System.Collections.ICollection )options ).CopyTo( array, index );
		}
		
		public System.Collections.IEnumerator GetEnumerator()
		{
			return ( ( System.Collections.IEnumerable )options ).GetEnumerator();
		}

		void OnLeftButtonClicked()
		{
			if( IsEnabled )
			{
				// Stepping past the first item relies on SanitizeIndex to wrap or clamp.
				Select( SelectedIndex - 1 );
			}
		}

		void OnRightButtonClicked()
		{
			if( IsEnabled )
			{
				Select( SelectedIndex + 1 );
			}
		}

		void OnSumitButtonClicked()
		{
			if( IsEnabled && ButtonSubmit != null && OnSubmit != null )
			{
				// The submit handler receives the current index and item, which may be null.
				OnSubmit( SelectedIndex, SlelectedItem );
			}
		}

		public void Select( int index )
		{
			if( index != SelectedIndex )
			{
				int oldIndex = SelectedIndex;
				SelectedIndex = index;

				if( OnValidateChanged != null )
				{
					// The index is sanitized first, so validators see the wrapped or clamped
					// index.
					SanitizeIndex();

					// Each validator is called on its own; the first one that returns false
					// restores the old index, and no update or OnChanged follows.
					foreach( OnItemValidateChangedDelegate action in OnValidateChanged.GetInvocationList() )
					{
						if( !action( SelectedIndex, SlelectedItem ) )
						{
							// Validation failed - revert to old index
							SelectedIndex = oldIndex;
							SanitizeIndex();
							return;
						}
					}
				}

				UpdateOptionButton();

				if( OnChanged != null )
				{
					OnChanged( SelectedIndex, SlelectedItem );
				}
			}
		}

		void SanitizeIndex()
		{
			// Out-of-range indices wrap through Utils.Mod when Cycle is set; otherwise they clamp,
			// so with 3 items an index of 5 becomes 2 and -1 becomes 0, and on an empty list the
			// clamp gives -1.
			SelectedIndex = SelectedIndex >= 0 && SelectedIndex < options.Count ? SelectedIndex : Cycle ? Utils.Mod( SelectedIndex, options.Count ) : Mathf.Min( Mathf.Max( SelectedIndex, 0 ), options.Count - 1 );
		}

		void UpdateOptionButton()
		{
			SanitizeIndex();

			UpdateOption();
			UpdateNavigationButtons();
		}

		void UpdateOption()
		{
			// When nothing is selected, the label keeps its previous text.
			if( LabelValue != null && SlelectedItem != null )
			{
				LabelValue.text = SlelectedItem.GetLabel();
			}
		}

		void UpdateNavigationButtons()
		{
			if( !Cycle )
			{
				// Without cycling, left is off at the first item and right is off at the last;
				// either button may be missing, as in Enable.
				ButtonLeft.Map( b => b.Enable( SelectedIndex > 0 ) );
				ButtonRight.Map( b => b.Enable( SelectedIndex >= 0 && SelectedIndex < options.Count - 1 ) );
			}
			else
			{
				ButtonLeft.Map( b => b.Enable( true ) );
				ButtonRight.Map( b => b.Enable( true ) );
			}
		}

	}

}
