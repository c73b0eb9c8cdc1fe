/*
 * Wraps the Button required on the same object: its touches are raised again as this component's
 * OnTouched unless Disabled is set, and SetSelected swaps the button's sprite between the two
 * named sprites.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    [RequireComponent(typeof(Button))]
    public class SelectableButton : Node
    {
        public delegate void SelectableButtonHandler(SelectableButton button);

        /// <summary>
        /// The empty default handler lets OnTouched be invoked without a null check.
        /// </summary>
        public event SelectableButtonHandler OnTouched = delegate { };

        public bool Disabled { get; set; }

        public string SelectedSprite;
        public string NonSelectedSprite;

        private Button button;

        protected override void OnAwake()
        {
            base.OnAwake();
            button = GetComponent<Button>();
            button.OnTouched += OnButtonTouched;
        }

        protected virtual void OnButtonTouched(Button button)
        {
            if(!Disabled) OnTouched(this);
        }

        public virtual void SetSelected(bool selected)
        {
            // Skipped while the object is inactive in the hierarchy; otherwise the sprite changes
            // one frame later.
            if (!gameObject.activeInHierarchy) return;
            this.WaitForFramesAndExec(1, () =>
            {
                button.SetSprite(selected ? SelectedSprite : NonSelectedSprite);
            });
        }
    }
}
