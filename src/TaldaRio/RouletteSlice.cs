/*
 * Represents one roulette slice: its id label, colour, knob collider, lights and shadow. Init must
 * run first. It stores the roulette and id, finds the child objects, hides the position label,
 * lights and shadow, and paints the slice. SetCurrent, SetSelected and ResetSlice change the two
 * state flags and repaint through UpdateSlice. Subclasses can override the colour, text, reset and
 * selection hooks.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class RouletteSlice : Node
    {
        public bool CheckKnobAngle;
        /// <summary>
        /// The colour lists are cycled by SliceId. Each needs at least one entry, because an empty
        /// list makes the modulo divide by zero.
        /// </summary>
        public List<Color> NormalColor;
        public List<Color> SelectedColor;
        public List<Color> CurrentColor;

        public int SliceId { get; private set; }
        public bool IsCurrent { get; private set; }
        public bool IsSelected { get; private set; }

        protected Roulette roulette;
        protected RouletteKnob knob;
        protected tk2dTextMesh labelSlice;
        protected tk2dSprite spriteSlice;
        private tk2dTextMesh labelSlicePosition;

        protected GameObject lightParticles;
        private tk2dSprite shadow;

        public virtual void Init( Roulette roulette, int id)
        {
            this.roulette = roulette;
            SliceId = id;

            labelSlice = GetChildLabel("LabelSlice");
            spriteSlice = GetComponent<tk2dSprite>();
            // Each slice finds its own knob, named Knob plus the id (for example Knob3 for slice
            // 3), and starts it with collisions off.
            knob = GetChildWidget<RouletteKnob>(string.Format("Knob{0}", SliceId.ToString()));
            SetKnobCollision(false);


            labelSlicePosition = GetChildLabel("LabelSlicePosition");
            if (labelSlicePosition)
            {
                labelSlicePosition.text = SliceId.ToString();
                labelSlicePosition.SetActive(false);
            }

            // Get lights references and disable them
            lightParticles = GetChildGameObject("Lights");
            // The lights stay hidden until HighlightSelectedSlice shows them for the selected
            // slice.
            lightParticles.Map(x =>
            {
                x.SetActive(false);
            });

            // Get shadow references and disable it
            shadow = GetChildSprite("Shadow");
            // The shadow stays hidden until HighlightSelectedSlice shows it on a slice that is not
            // selected.
            shadow.Map(x =>
            {
                x.gameObject.SetActive(false);
            });

            UpdateSlice();
        }

        public void ShowPosition(bool show)
        {
            if (labelSlicePosition)
                labelSlicePosition.SetActive(show);
        }

        public virtual void ResetSlice()
        {
            IsCurrent = false;
            IsSelected = false;
            UpdateSlice();
        }

        public void SetCurrent(bool isCurrent)
        {
            IsCurrent = isCurrent;
            UpdateSlice();
        }

        public void SetSelected()
        {
            IsSelected = true;
            UpdateSlice();
            // Repaints before calling the OnSelected hook, so overrides already see the selected
            // colour applied.
            OnSelected();
        }

        protected virtual void UpdateSlice()
        {
            if (labelSlice != null)
                labelSlice.text = GetLabelText();
            if (spriteSlice != null)
                spriteSlice.color = GetSliceColor();
        }

        protected virtual Color GetSliceColor()
        {
            // Selected takes priority over current, which takes priority over normal. Example:
            // SliceId 5 with two selected colours picks index 1.
            return (IsSelected ? SelectedColor[SliceId % SelectedColor.Count]
                : (IsCurrent ? CurrentColor[SliceId % CurrentColor.Count] : NormalColor[SliceId % NormalColor.Count]));
        }

        protected virtual string GetLabelText()
        {
            return SliceId.ToString();
        }

        public virtual void OnSelected()
        {

        }

        public void SetKnobCollision( bool enable)
        {
            knob.Map(k => {
                k.SetCollisions(enable);
           });
        }

        public virtual void HighlightSelectedSlice()
        {
            // The selected slice lights up, and every other slice shows its shadow.
            if (IsSelected) {
                lightParticles.Map(x =>
                {
                    x.SetActive(true);
                });
            }
            else {
                shadow.Map(x =>
                {
                    // Reads the sorting order before activating and writes it back afterwards, so
                    // activation does not change where the shadow is drawn.
                    var currentSorting = x.GetSortingOrder();
                    x.gameObject.SetActive(true);
                    x.SortingOrder = currentSorting;
                });
            }
        }
    }   
}
