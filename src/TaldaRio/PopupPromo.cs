/*
 * Queues one WidgetPromo card per benefit, from a list of either Benefit or BenefitWrapper, and
 * shows the cards in the order they were added. Opening the popup shows the first card, and each
 * card collected calls OnBenefitCollected to show the next. With the queue empty, ShowNext closes
 * the popup. So Init must run before the popup opens, or it closes at once.
 */
using System;
using System.Collections.Generic;
using TaldaRio.REST.Minigames;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Promo rewards: one WidgetPromo card per benefit, shown one at a time; each collected card
    /// shows the next one and the last one closes the popup.
    /// </summary>
    public class PopupPromo : Popup
    {
        public WidgetPromo WidgetPromoPrefab;

        public Action OnBenefitCollected;

        readonly Queue<WidgetPromo> promosToShow = new Queue<WidgetPromo>();

        protected override void OnAwake()
        {
            base.OnAwake();

            Closable = false;
            // OnBenefitCollected is a public field and can be reassigned; it starts as ShowNext.
            OnBenefitCollected = ShowNext;
            OnOpen += _ => ShowNext();
        }

        public void Init(List<Benefit> benefits)
        {
            foreach (Benefit benefit in benefits)
            {
                AddPromo().Init(benefit, this);
            }
        }

        public void Init(List<BenefitWrapper> benefits)
        {
            foreach (BenefitWrapper benefit in benefits)
            {
                AddPromo().Init(benefit, this);
            }
        }

        WidgetPromo AddPromo()
        {
            // Cards are created at the popup's local origin with their scale reset to one on the
            // next line.
            WidgetPromo promo = InstantiateObject(WidgetPromoPrefab.gameObject, transform, Vector3.zero).GetComponent<WidgetPromo>();
            promo.transform.localScale = Vector3.one;
            promosToShow.Enqueue(promo);
            return promo;
        }

        void ShowNext()
        {
            if (promosToShow.Count > 0)
            {
                promosToShow.Dequeue().ShowItem();
            }
            else
            {
                Close();
            }
        }
    }
}
