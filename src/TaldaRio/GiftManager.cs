/*
 * Keeps the last gift list fetched through GiftApiRequests in CurrentGifts and forwards the same
 * list to the caller.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class GiftManager : SingletonDefault<GiftManager>
    {
        public List<GiftModel> CurrentGifts = new List<GiftModel>();

        public void GetGifts(System.Action<List<GiftModel>> onSuccess, System.Action<string> onError)
        {
            GiftApiRequests.GetGifts(gifts =>
            {
                // Clear followed by AddRange keeps the same list instance, so holders of
                // CurrentGifts see the new contents. On error the list stays as it was.
                CurrentGifts.Clear();
                CurrentGifts.AddRange(gifts);

                onSuccess.SafeInvoke(gifts);
            }, onError);
        }
    }
}
