/*
 * Gift wraps one server gift record, reads its values from short keys, maps its raw reason string
 * to ReasonType, and caches its benefit and sender on first use. Accept and Reject send the answer
 * through GameClient, fire the gift's own callback, and then tell GiftController, which drops the
 * gift from PendingGifts. GiftController stores refresh requests as a flag and acts on them in its
 * late update once the current scene allows. HandlePendingGifts rebuilds the pending list and
 * auto-accepts the gifts that qualify.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class Gift : SFSObjectWrapper<Gift>
	{
		/// <summary>
		/// UpdateObject assigns Unkown to any raw reason its switch does not list. IsAutoAccept
		/// treats Unkown and several other values specially.
		/// </summary>
		public enum ReasonType
		{
			Unkown = -1,
			Admin = 0,
			LevelUp,
			Affiliate,
			Server,
			FriendBuy,
			FriendPayment,
			FriendInventory,
			RankWeekWinner,
			BingoCardGift,
			RequestGift,
			RestaurantSlotsFreeSpins,
			TournamentWinner,
			Subscription,
			FastPromo,
			LuckyBallWin,
			Action,
			MiniGameWin,
			WOFMysteryPrize,
			LocoSlotsFreeSpins,
			GIVE_BINGOTOURNAMENT_WINNER
		}

		public ReasonType Reason { get; private set; }
		/// <summary>
		/// This is read from the data on every access. A missing "r" gives an empty string, which
		/// maps to Unkown. The value is also used inside locale keys for titles and descriptions.
		/// </summary>
		public string ReasonRaw { get { return GetString("r", string.Empty); } }
		public bool IsUsed { get; private set; }

		/// <summary>
		/// Filled on the first GetBenefit call. UpdateObject here does not clear it.
		/// </summary>
		private Benefit cachedBenefit;
		private RankExtract cachedSender;

		public System.Action OnAccepted;
		public System.Action OnRejected;

		public Gift(object obj) : base(obj){}

		public override void UpdateObject()
		{
			base.UpdateObject();
			// The raw value is lowercased before matching, so differences in case still match.
			switch (ReasonRaw.ToLowerInvariant()) {
				case "give.admin": Reason = ReasonType.Admin; break;
				case "give.levelup": Reason = ReasonType.LevelUp; break;
				case "give.affiliate": Reason = ReasonType.Affiliate; break;
				case "give.server": Reason = ReasonType.Server; break;
				case "give.friend.buy": Reason = ReasonType.FriendBuy; break;
				case "give.friend.payment": Reason = ReasonType.FriendPayment; break;
				case "give.friend.inventary": Reason = ReasonType.FriendInventory; break;
				case "give.rankweek.winner": Reason = ReasonType.RankWeekWinner; break;
				case "bingo.card.gift": Reason = ReasonType.BingoCardGift; break;
				case "give.request": Reason = ReasonType.RequestGift; break;
				case "restaurant.freespin": Reason = ReasonType.RestaurantSlotsFreeSpins; break;
				case "give.tournament.winner": Reason = ReasonType.TournamentWinner; break;
				case "give.subscription": Reason = ReasonType.Subscription; break;
				case "give.fastpromo": Reason = ReasonType.FastPromo; break;
				case "give.luckyball": Reason = ReasonType.LuckyBallWin; break;
				case "give.action": Reason = ReasonType.Action; break;
				case "give.minigame": Reason = ReasonType.MiniGameWin; break;
				case "wof.mysteryprize": Reason = ReasonType.WOFMysteryPrize; break;
				case "locoslots.free.spins": Reason = ReasonType.LocoSlotsFreeSpins; break;
				case "give.bingotournament.winner": Reason = ReasonType.GIVE_BINGOTOURNAMENT_WINNER; break;
			
				default: Reason = ReasonType.Unkown; break;
			}			
		}

		public long GetId()
		{
			// Returns -1 when "id" is absent. The id drives Equals, GetHashCode and the
			// accept/reject requests.
			return GetLong("id", -1);
		}

		public Benefit GetBenefit()
		{
			if (cachedBenefit == null) {
				// If CreateOrNull yields null, the cache stays null and the next call tries again.
				cachedBenefit = SFSObjectWrapper<Benefit>.CreateOrNull(GetObject("b", null));
			}
			return cachedBenefit;
		}

        /// <summary>
        /// Tries each source in turn: the gift's own message, the benefit's text, the locale key
        /// "Gifts.Description.{ReasonRaw}", and last the generic benefit string.
        /// </summary>
        public string GetLocalDescription()
        {
            string msg = GetMessage();
            if(!string.IsNullOrEmpty(msg))
            {
                return msg;
            }

            Benefit benefit = GetBenefit();
            if (benefit != null)
            {
                string benefitText = benefit.GetLocalText();
                if (!string.IsNullOrEmpty(benefitText))
                {
                    return benefitText;
                }
            }

            string localDesc;
			if (Locales.Instance.TryGet($"Gifts.Description.{ReasonRaw}", out localDesc)) {
				return localDesc;
			}
			return Locales.Instance.Get("Gifts.Benefit.Generic");
        }

		private string GetLocalTitleInternal()
		{
            Benefit benefit = GetBenefit();
            if(benefit != null)
            {
                string benefitText = benefit.GetLocalTitleText();
				if(!string.IsNullOrEmpty(benefitText))
                {
                    return benefitText;
                }
            }

			string localTitle;
			if (Locales.Instance.TryGet($"Gifts.Title.{ReasonRaw}", out localTitle)) {
				return localTitle;
			}
			return Locales.Instance.Get("Gifts.TitleGeneric");
		}

        /// <summary>
        /// Example: amount 3 turns "Title" into "Title (x3)". An amount of 1 or the missing-value
        /// -1 leaves the title unchanged.
        /// </summary>
        public string GetLocalTitle()
        {
			string localTitle = GetLocalTitleInternal();
            if(GetAmount() > 1)
            {
                localTitle = $"{localTitle} (x{GetAmount()})";
            }
            return localTitle;
        }

		public string GetMessage()
        {
			return GetString("m", string.Empty);
        }

		public int GetAmount()
		{
			return GetInt("ag", -1);
		}

		public long GetExpirationDate()
		{
			return GetLong("d", -1);
		}

		public RankExtract GetSender()
		{
			if (cachedSender == null) {
				// The sender is built from element 0 of the "f" array. If the array is absent, the
				// cache stays null and later calls look again.
				Sfs2X.Entities.Data.SFSArray array = GetCollection("f", null) as Sfs2X.Entities.Data.SFSArray;
				if (array != null) {
					cachedSender = array.GetArray(0, null).NullChain(data => new RankExtract(data));
				}
			}
			return cachedSender;
		}

        public bool IsPetition()
        {
            return GetBool("rq", false);
        }

        /// <summary>
        /// Petitions and GIVE_BINGOTOURNAMENT_WINNER are not auto-accepted. Because &amp;&amp;
        /// binds tighter than ||, the middle group is true when the reason is none of
        /// BingoCardGift, WOFMysteryPrize, LocoSlotsFreeSpins or Unkown, or when the amount is at
        /// most 0. Example: a BingoCardGift with amount 2 waits for the user, while one with amount
        /// 0 or a missing amount (-1) is accepted automatically.
        /// </summary>
        public bool IsAutoAccept()
		{
            return !IsPetition() && (Reason != ReasonType.BingoCardGift &&
                                    Reason != ReasonType.WOFMysteryPrize &&
                                    Reason != ReasonType.LocoSlotsFreeSpins &&
                                    Reason != ReasonType.Unkown || GetAmount() <= 0) && Reason != ReasonType.GIVE_BINGOTOURNAMENT_WINNER;
		}

		/// <summary>
		/// Does nothing without a GameClient. Otherwise it sends the request, runs OnAccepted, lets
		/// the controller remove the gift from PendingGifts, and sets IsUsed last.
		/// </summary>
		public void Accept()
		{
			GameClient gameClient = GameClient.Get();
			if (gameClient != null)
			{
				PSLog.L(CommonLogCategories.Gifts).Invoke(PSLog.Format("Accepting gift:{0}", this));
				gameClient.RequestAcceptGift(GetId(), true);
				OnAccepted?.Invoke();
				GameController.GetInstance().GiftController.NotifyGiftAccepted(this);
				IsUsed = true;
			}
		}

        /// <summary>
        /// Shows the gift in a dialog. After an acceptance, Accept has already removed this gift
        /// from PendingGifts, so index 0 is the next gift and the chain moves on. Declining leaves
        /// IsUsed false, which stops the chain.
        /// </summary>
        public void AcceptChain()
        {
			Scene scene = GameController.Instance == null ? null : GameController.Instance.CurrentScene;

			if (!IsUsed && scene)
			{
				scene.ShowMessage(GetLocalDescription(), GetLocalTitle(),
					(accept) =>
					{
						if (accept)
						{
							Accept();
						}

						if (IsUsed && GameController.Instance != null && GameController.Instance.GiftController != null && GameController.Instance.GiftController.PendingGifts.Count > 0)
						{
							GameController.Instance.GiftController.PendingGifts[0].AcceptChain();
						}
					},
					null, true, null, false, true);
			}
		}

        /// <summary>
        /// Uses the same dialog as AcceptChain but does not open the next pending gift.
        /// </summary>
        public void AcceptWithDialog()
		{
			Scene scene = GameController.Instance == null ? null : GameController.Instance.CurrentScene;

			if (!IsUsed && scene)
			{
				scene.ShowMessage(GetLocalDescription(), GetLocalTitle(),
					(accept) =>
					{
						if (accept)
						{
							Accept();
						}
					},
					null, true, null, false, true);
			}
		}

		/// <summary>
		/// Mirrors Accept, sending the same request with false.
		/// </summary>
		public void Reject()
		{
			GameClient gameClient = GameClient.Get();
			if (gameClient != null)
			{
				PSLog.L(CommonLogCategories.Gifts).Invoke(PSLog.Format("Rejecting gift:{0}", this));
				gameClient.RequestAcceptGift(GetId(), false);
				OnRejected?.Invoke();
				GameController.GetInstance().GiftController.NotifyGiftRejected(this);
				IsUsed = true;
			}
		}

		public bool TryToAutoAccept()
		{
			if (IsAutoAccept())
			{
				Accept();
				return true;
			}
			return false;
		}

        /// <summary>
        /// Two gifts of the same runtime type are equal when their ids match. PendingGifts.Remove
        /// relies on this to find a gift even through a different instance.
        /// </summary>
        public override bool Equals(object obj)
        {
			if (object.ReferenceEquals(null, obj))
			{
				return false;
			}

			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}

			if (this.GetType() != obj.GetType())
            {
				return false;
            }

			var other = (Gift)obj;
			return this.GetId() == other.GetId();
        }

        public override int GetHashCode()
        {
            // Casts the long id to int, so equal ids always give equal hashes.
            return (int)GetId();
        }

        public override string ToString()
		{
			return $"<{this.GetType()} ID:{GetId()}, IsUsed:{IsUsed}, ReasonRaw:{ReasonRaw}, IsPetition:{IsPetition()}>";
		}
	}

    /// <summary>
    /// This persistent component owns the list of gifts that are still waiting for the user.
    /// Refresh requests only set a flag, and HandleLateUpdate turns that flag into a real request.
    /// </summary>
    public class GiftController : MonoBehaviour, TaldaRio.UI.UITypes.IUpdateHandler
    {
        public delegate void GiftListDelegate(List<Gift> gifts);
        public delegate void GiftDelegate(Gift gift);
        public delegate void GiftsRefreshedDelegate();

        protected GameClient gameClient;

        /// <summary>
        /// Holds only gifts that were not auto-accepted. NotifyGiftAccepted and NotifyGiftRejected
        /// remove gifts from it, and AcceptChain reads index 0.
        /// </summary>
        public List<Gift> PendingGifts = new List<Gift>();

        public GiftListDelegate OnGiftsReceived;
        public GiftDelegate OnGiftAccepted;
        public GiftDelegate OnGiftRejected;
        public GiftsRefreshedDelegate OnGiftsRefreshed;

        /// <summary>
        /// The last count passed to CheckForGiftsCustomSystem.
        /// </summary>
        private int giftsStored;

        /// <summary>
        /// Set when the worker starts and cleared by HandlePendingGifts or SetRefreshing(false).
        /// While it is set, new checks are ignored.
        /// </summary>
        private bool refreshing;
        private bool refreshPending;

        private void Awake()
        {
            this.MakePersistent();
        }

        private void Start()
        {
			gameClient = GameClient.Get();
            GameController.RegisterUpdateCallback(this);
            // The controller is registered twice, with the second call passing true. Queued
            // refreshes run in HandleLateUpdate.
            GameController.RegisterUpdateCallback(this, true);
        }

        private void OnDestroy()
        {
	        GameController.UnregisterUpdateCallback(this);
        }

        private void RefreshGifts()
        {
            refreshPending = true;
        }

        /// <summary>
        /// The refreshing flag is set before the gameClient check. With the custom gift system off,
        /// this asks the server to send the stored gifts. With it on, it raises OnGiftsRefreshed.
        /// In either case refreshing stays set until HandlePendingGifts or SetRefreshing clears it.
        /// </summary>
        private void RefreshGiftsWorker()
        {
	        if(refreshing)
	        {
		        return;
	        }
	        refreshing = true;
	        if (gameClient != null)
			{
				if(!BaseSettings<ProjectSettings>.GetInstance().GameSettings.UseCustomGiftSystem)
                {
					gameClient.RequestStoreGifts();
				}
				else if(OnGiftsRefreshed != null)
                {
					OnGiftsRefreshed();
                }
			}
        }

        public void HandleUpdate()
        {

        }

        public void HandleLateUpdate()
        {
	        if (!refreshPending || refreshing)
	        {
		        return;
	        }
	        
	        var currentScene = GameController.Instance != null ? GameController.Instance.CurrentScene : null;
	        
	        // While the scene is the login scene, shows a system popup or shows loading,
	        // refreshPending stays set, so the refresh is tried again on a later frame.
	        if (currentScene == null || currentScene.IsLogin || currentScene.IsPopupOpen<PopupSystem>(null) ||
	            currentScene.IsLoadingShown())
	        {
		        return;
	        }

			refreshPending = false;
			RefreshGiftsWorker();
        }

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return isActiveAndEnabled;
        }

        /// <summary>
        /// Example: if the server reports 3 gifts and 3 are already pending, nothing happens; a
        /// report of 4 flags a refresh. Counts of zero or less are ignored.
        /// </summary>
        public void CheckForGifts(int numPendingGifts)
        {
	        if (refreshing || numPendingGifts <= 0 || numPendingGifts == PendingGifts.Count)
	        {
		        return;
	        }

			RefreshGifts();
        }

        /// <summary>
        /// This also skips a count equal to the previous report, and it stores the count in every
        /// case. Example: with an empty list, a report of 2 flags a refresh and a second report of
        /// 2 does not.
        /// </summary>
        public void CheckForGiftsCustomSystem(int numPendingGifts)
        {
            if(!refreshing && numPendingGifts > 0 && numPendingGifts != PendingGifts.Count && numPendingGifts != giftsStored)
            {
                RefreshGifts();
            }
            giftsStored = numPendingGifts;
        }

        /// <summary>
        /// Clears refreshing and rebuilds the list from the last incoming gift to the first, so the
        /// stored order is reversed. Gifts accepted automatically are left out, and OnGiftsReceived
        /// fires only when some gifts remain.
        /// </summary>
        public void HandlePendingGifts(long sendTime, List<Gift> pendingGifts)
        {
            refreshing = false;
            PendingGifts.Clear();
            
            for (var i = pendingGifts.Count - 1; i >= 0; i--)
            {
	            var gift = pendingGifts[i];
	            if (gift.TryToAutoAccept() == false)
	            {
		            PendingGifts.Add(gift);
	            }
            }

	        if (PendingGifts.Count > 0 && OnGiftsReceived != null) {
				OnGiftsReceived(PendingGifts);
			}
        }

        public void NotifyGiftAccepted(Gift gift)
        {
            PendingGifts.Remove(gift);
            if(OnGiftAccepted != null)
            {
                OnGiftAccepted(gift);
            }
        }

        public void NotifyGiftRejected(Gift gift)
        {
            PendingGifts.Remove(gift);
            if (OnGiftRejected != null)
            {
                OnGiftRejected(gift);
            }
        }

        public void SetRefreshing(bool value)
        {
            refreshing = value;
        }
    }
}
