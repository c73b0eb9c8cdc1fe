/*
 * Event types raised around the store controller: one for initialization and three for purchase
 * outcomes (success, cancellation and failure). The purchase events share a base that holds the
 * payment receipt and payment zone as read-only properties set in the constructor. They pass no
 * extra data to BaseEvent, so listeners tell outcomes apart by event type.
 */
using System.Collections;
using TaldaRio.Events;
using UnityEngine;

namespace TaldaRio
{
    public abstract class StoreControllerEvent : BaseEvent
    {
        /// <summary>
        /// The optional Hashtable is handed straight to BaseEvent; none of the subclasses here
        /// supply one.
        /// </summary>
        protected StoreControllerEvent(Hashtable data = null) : base(data)
        {
        }
    }

    public class StoreControllerInitializedEvent : StoreControllerEvent
    {
        public StoreControllerInitializedEvent() : base()
        {
        }
    }

    public abstract class StoreControllerOnPurchaseEvent : StoreControllerEvent
    {
        protected StoreControllerOnPurchaseEvent(PaymentReceipt receipt, PaymentZone z) : base()
        {
            Receipt = receipt;
            PaymentZone = z;
        }

        public PaymentReceipt Receipt { get; private set; }
        public PaymentZone PaymentZone { get; private set; }
    }

    public class StoreControllerOnPurchaseSuccessEvent : StoreControllerOnPurchaseEvent
    {
        public StoreControllerOnPurchaseSuccessEvent(PaymentReceipt receipt, PaymentZone z) : base(receipt, z)
        {
        }
    }

    public class StoreControllerOnPurchaseCancelledEvent : StoreControllerOnPurchaseEvent
    {
        public StoreControllerOnPurchaseCancelledEvent(PaymentReceipt receipt, PaymentZone z) : base(receipt, z)
        {
        }
    }

    public class StoreControllerOnPurchaseFailedEvent : StoreControllerOnPurchaseEvent
    {
        public StoreControllerOnPurchaseFailedEvent(PaymentReceipt receipt, PaymentZone z) : base(receipt, z)
        {
        }
    }
}
