/*
 * Jackpot popup that shows the prize as "+amount", shouts the special-prize sound and closes
 * itself TimeToClose seconds after awake.
 */
using UnityEngine;
using TaldaRio.Extensions;
using Bingo.SFX;

namespace TaldaRio.Bingo
{
    public class PopupBingo75Jackpot : Popup
    {
        public float TimeToClose = 4;

        protected override void OnAwake()
        {
            base.OnAwake();

            // The timer starts in OnAwake, so a TimeToClose value set after awake, for example
            // just before Init, no longer changes the delay.
            Invoke("CloseInvoked", TimeToClose);
        }

        public void Init(long prize, string currency)
        {
            GetChildLabel("LabelPrize").text = "+{0}".Fmt(prize.ToStringLocale());

            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(Bingo75ShouterKeys.SPECIAL_PRIZE);
        }

        private void CloseInvoked()
        {
            // Closes only if ValidGameObject still holds when the timer fires.
            if (this.ValidGameObject())
                Close();
        }
    }
}
