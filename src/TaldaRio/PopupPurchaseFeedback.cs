using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Shown after a purchase: one WidgetPurchaseFeedback per benefit of the pack (amounts scaled
    /// by its multiplier), collected one at a time; the last one closes the popup.
    /// </summary>
    public class PopupPurchaseFeedback : Popup
    {
        public WidgetPurchaseFeedback WidgetPurchaseFeedbackPrefab;

        readonly Queue<WidgetPurchaseFeedback> benefitsToShow = new Queue<WidgetPurchaseFeedback>();

        protected override void OnAwake()
        {
            base.OnAwake();

            Closable = false;
            OnOpen += _ => OnBenefitCollected();
        }

        public void Init(Pack pack)
        {
            foreach (Benefit benefit in pack.Benefits)
            {
                WidgetPurchaseFeedback widget = InstantiateObject(WidgetPurchaseFeedbackPrefab.gameObject, transform, Vector3.zero).GetComponent<WidgetPurchaseFeedback>();
                widget.transform.localScale = Vector3.one;
                widget.Init(benefit, pack.Multiplier, this);
                benefitsToShow.Enqueue(widget);
            }
        }

        /// <summary>
        /// Shows the next benefit, or closes once every one was collected.
        /// </summary>
        public void OnBenefitCollected()
        {
            if (benefitsToShow.Count > 0)
            {
                benefitsToShow.Dequeue().ShowItem();
            }
            else
            {
                Close();
            }
        }
    }
}
