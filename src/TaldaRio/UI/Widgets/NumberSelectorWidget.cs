/*
 * A widget that builds an integer within an Interval<int>, with one option button per decimal
 * digit. Init clones Template into Content once for each digit MathUtils.Digits counts in the
 * larger absolute bound, and fills each clone with the options 0 to 9. Value puts the digits
 * together lazily, and every option change marks it dirty and checks the result against the
 * interval.
 */
namespace TaldaRio.UI.Widgets
{
    using System;
    using System.Collections.Generic;
    using Extensions;
    using UnityEngine;

    using Object = UnityEngine.Object;

    [UIWidget("UICoreLib", "Common")]
    public class NumberSelectorWidget : UIWidget
    {
        private int value;
        /// <summary>
        /// Set whenever a digit may have changed; the next read of Value recomputes the cached
        /// number.
        /// </summary>
        private bool isValueDirty = false;

        private Interval<int> interval;
        private List<OptionButton> optionButtons = new List<OptionButton>();

        [Header("Setup")]
        public OptionButton Template;
        public Transform Content;

        public int Value
        {
            get
            {
                // Sums each selected digit times its place value, with index 0 highest; for
                // example, digits 4, 0, 7 give 400 + 0 + 7 = 407.
                if (isValueDirty)
                {
                    value = 0;

                    for (var index = 0; index < optionButtons.Count; index++)
                    {
                        value += (int) Mathf.Pow(10, optionButtons.Count - 1 - index) *
                                 (int) optionButtons[index].SlelectedItem.GetValue();
                    }

                    isValueDirty = false;
                }

                return value;
            }
        }

        public bool IsValid
        {
            // Reading Value here first recomputes the number if any digit changed.
            get { return interval.Contains(Value); }
        }

        public void Init(Interval<int> interval)
        {
            this.interval = interval;
            SetupTemplate();
            // Marks Value dirty so that the first read builds the number from the initial digits.
            isValueDirty = true;
        }

        private void SetupTemplate()
        {
            // A missing Template or Content logs an error and leaves the widget without digit
            // buttons, so Value stays 0.
            if (Template == null)
            {
                PSLog.E(CommonLogCategories.UI).Invoke(PSLog.Format("NumberSelector missing it's Template!"));
                return;
            }

            if (Content == null)
            {
                PSLog.E(CommonLogCategories.UI).Invoke(PSLog.Format("NumberSelector missing it's Content!"));
                return;
            }

            // Absolute values are used, so an interval of -500..20 is sized by the digits of 500.
            var largestValue = Mathf.Max(Mathf.Abs(interval.Min), Mathf.Abs(interval.Max));
            var digits = MathUtils.Digits(largestValue);

            if (digits > 0)
            {
                for (var i = 0; i < digits; i++)
                {
                    var item = Instantiate(Template.gameObject).GetComponent<OptionButton>();
                    item.name = string.Format("number_{0}", i);
                    item.SetActive(true);
                    optionButtons.Add(item);
                    // Buttons are added in index order, and index 0 carries the highest place
                    // value in Value.
                    Content.AppendChild(item.gameObject, true);
                    InitOptionButton(i, item);
                }

                // Lays the digit buttons out horizontally; LayoutLater defers the layout pass.
                var grid = Content.GetOrAddComponent<GridLayout>();
                grid.Mode = UITypes.ScrollDirection.Horizontal;
                grid.RowOrientation = GridLayout.Orientation.Vertical;
                grid.LayoutLater(null);
            }
        }

        private void InitOptionButton(int index, OptionButton item)
        {
            // Every button offers the digits 0..9 as NumberOptionItems, whose GetValue returns the
            // int that Value casts back.
            for (var i = 0; i < 10; i++)
            {
                item.Add(new NumberOptionItem{Number = i}, i == index + 1);
            }

            // Marks Value dirty and returns whether the resulting number lies in the interval;
            // Value is recomputed on the next read in either case.
            item.OnValidateChanged += (i, optionItem) =>
            {
                isValueDirty = true;

                if (IsValid)
                {
                    return true;
                }
                else
                {
                    isValueDirty = true;
                    return false;
                }
            };
        }

        public static void CreateWidget(Interval<int> interval, Action<NumberSelectorWidget> onCreated,
            Transform parent = null, string customName = null, bool async = true)
        {
            InstantiateWidget<NumberSelectorWidget>(widget =>
            {
                if (widget != null)
                {
                    widget.Init(interval);
                }

                // onCreated also runs when instantiation yields null, so callers must handle a
                // null widget.
                onCreated(widget);
            }, parent, customName, async);
        }

        private class NumberOptionItem : OptionButton.IOptionItem
        {
            public int Number;

            public string GetLabel()
            {
                return Number.ToString();
            }

            public object GetValue()
            {
                return Number;
            }
        }
    }
}
