using System;
using TaldaRio.UI;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// A class that describes a whole set of buttons(radio buttons) related to each other
    /// Each time a button is selected, all the remaining buttons are set as not selected.
    /// Each button is a SelectableButton that can be set as selected.
    /// </summary>
    public class ButtonGroup : Node
    {
        /// <summary>
        /// An index into buttons; out-of-range values leave the group with nothing selected.
        /// </summary>
        public int initiallySelected;
        public SelectableButton[] buttons;

        private SelectableButton selectedButton;

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event ButtonGroupSelectionChanged OnSelectionChanged = delegate { };

        public delegate void ButtonGroupSelectionChanged(int selectedIndex);

        protected override void OnAwake()
        {
            base.OnAwake();

            // A null array throws here, unlike the accessors below, which allow null.
            if (buttons.Length == 0)
            {
                return;
            }

            SetButtonCallbacks();
        }

        protected override void OnStart()
        {
            base.OnStart();

            SelectInitialButton();
        }

        /// <summary>
        /// Sets all the buttons of the button group as normal (ie not selected)
        /// </summary>
        private void SetAllButtonsNormal()
        {
            foreach (SelectableButton button in buttons)
            {
                button.SetSelected(false);
            }
        }

        /// <summary>
        /// Set as selected the initially selected button
        /// </summary>
        public void SelectInitialButton()
        {
            SetAllButtonsNormal();
            SelectButton(initiallySelected);
        }

        /// <summary>
        /// Sets as selected the sprite based on the provided index.
        /// </summary>
        /// <param name="buttonIndex">Button index.</param>
        private void SelectButton(int buttonIndex)
        {
            if (buttonIndex < 0 || buttonIndex >= buttons.Length)
            {
                return;
            }

            selectedButton = buttons[buttonIndex];
            selectedButton.SetSelected(true);
            OnSelectionChanged(buttonIndex);
        }

        /// <summary>
        /// Sets the callbacks of the buttons
        /// At the moment, SelectableButton are coded to accept a callback of the form OnTouched(SelectableButton button)
        /// DO NOT USE <code>Widget.OnTouchedDelegate</code> as the buttons will not mark themselves as selected.
        /// </summary>
        private void SetButtonCallbacks()
        {
            foreach (SelectableButton button in buttons)
            {
                // The group depends on the buttons raising OnTouched with themselves as the
                // argument to track the current selection.
                button.OnTouched += OnButtonTouched;
            }
        }

        /// <summary>
        /// Callback invoked when any of the buttons is touched.
        /// </summary>
        /// <param name="button">Button.</param>
        private void OnButtonTouched(SelectableButton button)
        {
            if (selectedButton != null)
            {
                selectedButton.SetSelected(false);
            }

            // The index can be -1 if the button was added outside the array.
            SelectButton(button);
        }

        /// <summary>
        /// Sets a button as selected based on its reference.
        /// </summary>
        /// <param name="button">SelectableButton .</param>
        private void SelectButton(SelectableButton button)
        {
            selectedButton = button;
            selectedButton.SetSelected(true);
            OnSelectionChanged(GetButtonIndex(selectedButton));
        }

        /// <summary>
        /// Gets the index of a selectable button.
        /// </summary>
        /// <returns>The button index.</returns>
        /// <param name="button">Button.</param>
        private int GetButtonIndex(SelectableButton button)
        {
            for (int i = 0; i < buttons.Length; ++i)
            {
                if (button == buttons[i])
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets the index of the currently selected button.
        /// </summary>
        /// <returns>The selected index.</returns>
        public int GetSelectedIndex()
        {
            return GetButtonIndex(selectedButton);
        }

        /// <summary>
        /// Gets the currently selected button reference.
        /// </summary>
        /// <returns>The selected.</returns>
        public SelectableButton GetSelected()
        {
            return selectedButton;
        }

        /// <summary>
        /// Gets the button reference at the selected index
        /// </summary>
        /// <returns>The selectable button .</returns>
        /// <param name="index">Index.</param>
        public SelectableButton GetButtonAt(int index)
        {
            if (buttons == null || index < 0 || index >= buttons.Length)
            {
                return null;
            }

            return buttons[index];
        }

        /// <summary>
        /// Gets the number of buttons.
        /// </summary>
        /// <returns>The number of buttons.</returns>
        public int GetNumberOfButtons()
        {
            if (buttons == null)
            {
                return 0;
            }

            return buttons.Length;
        }
    }
}
