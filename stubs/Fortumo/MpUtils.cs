// Stand-in for the Fortumo in-app SDK (namespace mp: MpUtils, PaymentRequest, PaymentResponse): a billing stand-in, every payment answers failed
// unless a test called PayNextPayment.
using System;
using System.Collections.Generic;

namespace mp
{
    public class PaymentRequest
    {
        public string displayString;
        public string serviceId;
        public string appSecret;
        public string productName;
        public bool consumable;
    }

    public class PaymentResponse
    {
        public long messageId;
        public MessageStatus billingStatus;
    }

    public static class MpUtils
    {
        static long lastId;
        static bool payNext;
        static readonly Queue<PaymentResponse> broadcasts = new Queue<PaymentResponse>();
        static readonly Dictionary<long, PaymentResponse> responses = new Dictionary<long, PaymentResponse>();

        // For tests only: the next payment is answered billed.
        public static void PayNextPayment() { payNext = true; }

        // No payment is made here: each request is answered unpaid (or billed, once, after PayNextPayment) by a broadcast the game polls.
        public static void MakePayment(PaymentRequest request)
        {
            lock (broadcasts) broadcasts.Enqueue(new PaymentResponse { messageId = ++lastId, billingStatus = payNext ? MessageStatus.Billed : MessageStatus.Failed });
            payNext = false;
        }

        public static long PullBroadcastMessageId()
        {
            lock (broadcasts)
            {
                if (broadcasts.Count == 0) return 0;
                var response = broadcasts.Dequeue();
                responses[response.messageId] = response;
                return response.messageId;
            }
        }

        public static void QueryPaymentResponse(long messageId, Action<PaymentResponse> callback)
        {
            PaymentResponse response;
            lock (broadcasts) responses.TryGetValue(messageId, out response);
            callback(response);
        }
    }
}
