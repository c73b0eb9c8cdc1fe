/*
 * Singleton front for the daily bonus requests. It turns each raw result hash into a
 * DailyBonusModel for the caller. On failure, it forwards the message to the caller before logging
 * it under the HTTP category. Status reads and collect posts follow the same shape and differ only
 * in the request made and the log text.
 */
using TaldaRio.Events;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class DailyBonusManager : SingletonDefault<DailyBonusManager>
    {
        public void GetDailyBonusStatus(System.Action<DailyBonusModel> onSuccess, System.Action<string> onError)
        {
            DailyBonusApiRequests.GetDailyBonusStatus(bonus =>
                {
                    var dailyBonus = SFSObjectWrapper<DailyBonusModel>.CreateOrNull(bonus);
                    onSuccess.SafeInvoke(dailyBonus);
                },
                e =>
                {
                    onError.SafeInvoke(e);
                    PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error receiving daily bonus: {0}", e));
                }
            );
        }

        /// <summary>
        /// The model passed to onSuccess is built from the POST response itself, not from a
        /// separate status read.
        /// </summary>
        public void PostDailyBonusCollect(System.Action<DailyBonusModel> onSuccess, System.Action<string> onError)
        {
            DailyBonusApiRequests.PostDailyBonusCollect(
                hash =>
                {
                    var dailyBonusStatus = SFSObjectWrapper<DailyBonusModel>.CreateOrNull(hash);
                    onSuccess.SafeInvoke(dailyBonusStatus);
                },
                e =>
                {
                    onError.SafeInvoke(e);
                    PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error collecting daily bonus: {0}", e));
                }
            );
        }
    }
}
