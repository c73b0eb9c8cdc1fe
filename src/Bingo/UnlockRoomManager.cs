/*
 * Wraps the raw unlock-room request so callers receive an UnlockRoomModel instead of a hashtable.
 * Failures are passed on to the caller and then logged under the HTTP log category.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;

namespace Bingo
{
    public class UnlockRoomManager : SingletonDefault<UnlockRoomManager>
    {

        public void PostUnlockBingoRoom(string roomName, BingoRoom.UnlockTypeDefEnum unlockType, int amount, Action<UnlockRoomModel> onSuccess, Action<string> onError)
        {
            UnlockRoomApiRequests.PostUnlockBingoRoom(
                roomName,
                unlockType,
                amount,
                hash =>
                {
                    UnlockRoomModel threeSixteenWrapper = UnlockRoomModel.CreateOrEmpty(hash);
                    onSuccess.SafeInvoke(threeSixteenWrapper);
                }, e =>
                {
                    // The caller's error callback runs before the failure is written to the log.
                    onError.SafeInvoke(e);
                    PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error posting unlock room: {0}", e));
                });
        }
    }
}
