/*
 * Drives the pot panel of a bingo room. Init chooses the bingo or tombola pot children, loads the
 * room cover and an optional offer sticker from remote paths, and caches a buy label, a play label
 * and an avatar for each prize slot. UpdatePot, UpdateWinners and ClearState work on those cached
 * arrays and return early until Init has set isInitialized. ActivateBuyWidget switches between the
 * buy and play variants of the chosen pot. Pot amounts are also passed to the two
 * SuperBingoPrizeWidget children and to the current BingoGameScene's pot-update delegate.
 */
using TaldaRio;
using TaldaRio.Extensions;

namespace Assets.Scripts.Bingo.Widgets
{
	internal class BingoInfoWidget : Node
	{
		#region Inspector variables

		/// <summary>
		/// Slot count when the room mode is BINGO; any other mode uses NumberOfPrizesTombola. Init
		/// sizes its arrays from this, so each pot needs children Prize0 to Prize(n-1).
		/// </summary>
		public int NumberOfPrizesBingo = 3;
		public int NumberOfPrizesTombola = 5;

		#endregion

		#region Private members

		/// <summary>
		/// Set by Init and used as the loop bound in ClearState.
		/// </summary>
		int numberOfPrizes;
		UnityEngine.GameObject coverQuad, coverQuadOffer;
		tk2dTextMesh[] prizeLabelsBuy, prizeLabelsPlay;
		Avatar[] avatars;
		bool isInitialized;
		UnityEngine.GameObject activePotBuy, activePotPlay;
		SuperBingoPrizeWidget superBingoPlay;
		SuperBingoPrizeWidget superBingoBuy;

		/// <summary>
		/// Filled with the parent project name and the room cover name.
		/// </summary>
		const string REMOTE_URL_COVER = "graphicsResources/mobile/{0}/rooms/{1}/game-covers";
		const string REMOTE_URL_OFFERS = "graphicsResources/{0}/offers/{1}";

		#endregion
		
		#region Public methods

		public void Init(string roomName, BingoGameClient.BingoGameMode roomType, string sticker)
		{
			numberOfPrizes = roomType == BingoGameClient.BingoGameMode.BINGO ? NumberOfPrizesBingo : NumberOfPrizesTombola;
			prizeLabelsBuy = new tk2dTextMesh[numberOfPrizes];
			prizeLabelsPlay = new tk2dTextMesh[numberOfPrizes];
			avatars = new Avatar[numberOfPrizes];

			var potBingoBuy = GetChildGameObject("PotBingoBuy");
			// Only the buy pot for the room's mode starts visible and both play pots start hidden;
			// ActivateBuyWidget toggles them later.
			potBingoBuy.SetActive(roomType == BingoGameClient.BingoGameMode.BINGO);
			var potTombolaBuy = GetChildGameObject("PotTombolaBuy");
			potTombolaBuy.SetActive(roomType != BingoGameClient.BingoGameMode.BINGO);
			var potBingoPlay = GetChildGameObject("PotBingoPlay");
			potBingoPlay.SetActive(false);
			var potTombolaPlay = GetChildGameObject("PotTombolaPlay");
			potTombolaPlay.SetActive(false);
			activePotBuy = roomType == BingoGameClient.BingoGameMode.BINGO ? potBingoBuy : potTombolaBuy;
			activePotPlay = roomType == BingoGameClient.BingoGameMode.BINGO ? potBingoPlay : potTombolaPlay;

			string potType = roomType == BingoGameClient.BingoGameMode.BINGO ? "PotBingo" : "PotTombola";

			// The room named rookie uses another room's cover, chosen by whether the locale code
			// is pt; every other room uses its own name in the path.
			string roomNameCover = roomName.Equals("rookie") ? Singleton<Locales, SingletonNoFeatures>.GetInstance().LocaleCode == "pt" ? "salvadordabahia" : "madrid" : roomName;
			coverQuad = GetChildGameObject("CoverQuad");
			var cover = string.Format(REMOTE_URL_COVER, ProjectSettings.GetParentName(), roomNameCover);
			// The callback only logs a warning on a failed download.
			coverQuad.GetComponent<RemoteSprite>().SetSpriteLocale(cover, Locales.Instance.LocaleCode, (success) => 
            {
				UpdateImageSortingOrder(success, coverQuad);
			});

			coverQuadOffer = GetChildGameObject("CoverQuadOffer");
			// An empty sticker means no offer, so the offer quad is hidden.
			if (sticker != string.Empty){                                                                                                       
				coverQuadOffer.SetActive(true);
				var link = string.Format(REMOTE_URL_OFFERS, ProjectSettings.GetParentName(), sticker);
                coverQuadOffer.GetComponent<RemoteSprite>().SetSprite(link , (success) => 
                {
                    OnOfferImageDownloadCompleted(success, coverQuadOffer);
                });
			} else {
				coverQuadOffer.SetActive(false);
			}

			// Builds child paths, for example potType PotBingo with i 0 gives
			// PotBingoBuy/Prizes/Prize0/CoinsPrize/LabelPrizeCoinsAmount; avatars exist only under
			// the play pot.
			for (int i = 0; i < numberOfPrizes; i++)
			{
				prizeLabelsBuy[i] = GetChildLabel(string.Format("{0}Buy/Prizes/Prize{1}/CoinsPrize/LabelPrizeCoinsAmount", potType, i));
				prizeLabelsBuy[i].text = "0";

				prizeLabelsPlay[i] = GetChildLabel(string.Format("{0}Play/Prizes/Prize{1}/CoinsPrize/LabelPrizeCoinsAmount", potType, i));
				prizeLabelsPlay[i].text = "0";

				avatars[i] = GetChildAvatar(string.Format("{0}Play/Prizes/Prize{1}/Avatar", potType, i));
			}

			// In tombola rooms the last slot is hidden (with 5 prizes, Prize4) on both pots, but
			// its label and avatar stay cached and are still written.
			if (roomType == BingoGameClient.BingoGameMode.TOMBOLA)
			{
				GetChildGameObject(string.Format("{0}Buy/Prizes/Prize{1}", potType, numberOfPrizes - 1)).SetActive(false);
				GetChildGameObject(string.Format("{0}Play/Prizes/Prize{1}", potType, numberOfPrizes - 1)).SetActive(false);
			}

			superBingoBuy = this.GetChildWidget<SuperBingoPrizeWidget>(string.Format("{0}Buy/Prizes/SuperBingoPrizeWidget", potType));
			superBingoPlay = this.GetChildWidget<SuperBingoPrizeWidget>(string.Format("{0}Play/Prizes/SuperBingoPrizeWidget", potType));

			isInitialized = true;
        }

		public void UpdatePot(long[] prizes)
		{
			// Ignores calls before Init and arrays longer than the slot count; a shorter array
			// updates only the leading slots.
			if (!isInitialized || prizes.Length > prizeLabelsBuy.Length) return;
			for (int i = 0; i < prizes.Length; i++)
			{
				prizeLabelsBuy[i].text = prizes[i].ToStringLocale();
				// A play label only takes positive amounts, so a zero leaves its previous text.
				if (prizes[i] > 0)
					prizeLabelsPlay[i].text = prizeLabelsBuy[i].text;
			}

			var damn = (BingoGameClient)gameClient;
			var currentScene = GameController.Instance.CurrentScene as BingoGameScene;

			// With three or fewer amounts the last one is used, otherwise the second to last; five
			// tombola amounts use index 3.
			var lowestPrize = prizes.Length <= 3 ? prizes[prizes.Length - 1] : prizes[prizes.Length - 2];
			// The best prize reaches the super bingo widgets even when no BingoGameScene is
			// current.
			UpdateBestPrize(lowestPrize);
			if (currentScene == null) return;

			// The delegate gets false when that prize is below the room card prize, true
			// otherwise.
			if (lowestPrize < damn.GetRoomCardPrize())
				currentScene.OnPotUpdateDelegate(false);
			else
				currentScene.OnPotUpdateDelegate(true);

        }

		/// <summary>
		/// Only the play-side super bingo widget is told how many balls were drawn.
		/// </summary>
		public void UpdateSuperBingoState(int ballCount)
		{
			superBingoPlay.NotifyBallsDrawn(ballCount);
		}

		public void UpdateBestPrize(long prize)
		{
			superBingoBuy.UpdateBestPrize(prize);
			superBingoPlay.UpdateBestPrize(prize);
		}

		public void UpdateWinners(System.Collections.Generic.List<BingoWinners> winners)
		{
			if (!isInitialized || winners == null || winners.Count == 0) return;
			for (int i = 0; i < winners.Count; i++)
			{
				// Bingo winners use PriceType directly as the slot; other modes subtract 3, so a
				// PriceType value of 4 in a tombola room maps to slot 1.
				int prizeIndex = winners[i].RoomType == BingoGameClient.BingoGameMode.BINGO ? (int)winners[i].PriceType : ((int)winners[i].PriceType) - 3;
				UpdateWinners(prizeIndex, winners[i]);
			}
		}

		// Private Methods

		void UpdateWinners(int prizeIndex, BingoWinners winners)
		{
			if (!isInitialized || winners == null || winners.IdWinners == null || winners.IdWinners.Length < 1) return;
			
			// Any winner set reports false to the current BingoGameScene's pot delegate, when that
			// scene and delegate exist.
			GameController.GetCurrentScene().AsClass<BingoGameScene>().Map(currentScene =>
			{
				if (currentScene.OnPotUpdateDelegate != null)
					currentScene.OnPotUpdateDelegate(false);
			});

			// An out-of-range slot is skipped, but only after the delegate call above.
			if (avatars == null || avatars.Length < prizeIndex + 1 || prizeIndex < 0) return;

			// The queue cycles over the winner ids; the first is shown at once.
			LoopQueue<long> loop = LoopQueue<long>.FromArray(winners.IdWinners);
			Avatar avatar = avatars[prizeIndex];
			InitAvatar(avatar, loop.Next());

			NodeActionBlock blockAction = new NodeActionBlock();
			// One winner fades in once. Several winners repeat fade in, fade out, then load the
			// next id while blockAction holds the sequence; the load callback unblocks it, so each
			// fade-in waits for its image.
			NodeAction action = loop.Count <= 1 ? (NodeAction)NodeActionFadeIn.Create(1.0f) :
				NodeActionSequence.Create(
					NodeActionFadeIn.Create(1.3f),
													NodeActionFadeOut.Create(1.3f),
													NodeActionInvoke.Create(() =>
													{                       
														blockAction.Block = true;

														InitAvatar(avatar, loop.Next(), (show, obj) =>
						  {
															blockAction.Unblock();                                                                                     
														});
													}),
					blockAction
				)
				.Repeat(repeat: true);

			// Stops any earlier cycle on this avatar before starting the new one.
			avatar.StopAllActions();
			avatar.RunAction(action);
		}

		void InitAvatar(Avatar avatar, long talsavikId, System.Action<bool, UnityEngine.GameObject> onCompleted = null)
		{
			// onCompleted is handed to the image load, which the cycling sequence relies on to
			// unblock.
			avatar.InitImage(talsavikId, 0.34f, 1f, 0, UnityEngine.Vector2.zero, "UI", 4, onCompleted: onCompleted);
			avatar.Enable();
		}

		void UpdateImageSortingOrder(bool success, UnityEngine.GameObject image)
		{
			// Only logs a warning when the download failed and the object still exists; no sorting
			// order is changed.
			if (image.ValidGameObject())
			{
				if (success == false)
					UnityEngine.Debug.LogWarning("Download error with " + image.name, image);
			}
		}

		void OnOfferImageDownloadCompleted(bool successful, UnityEngine.GameObject image)
		{
			if (image.ValidGameObject())
			{
				// A loaded offer is drawn one sorting order above the cover; a failed one is
				// hidden.
				if (successful)
					image.SetSortingOrder(coverQuad.GetSortingOrder() + 1);
				else
				{
					coverQuadOffer.SetActive(false);
					UnityEngine.Debug.LogWarning("Download error with " + name, image);
				}
			}
		}

		/// <summary>
		/// Resets prize texts to 0 and stops and resets avatars; pot visibility and super bingo
		/// widgets are left as they are.
		/// </summary>
		public void ClearState()
		{
			if (!isInitialized) return;

			for (int i = 0; i < numberOfPrizes; i++)
			{
				prizeLabelsBuy[i].text = "0";
				prizeLabelsPlay[i].text = "0";
				avatars[i].StopAllActions();
				avatars[i].ResetState();
			}
		}

		public void ActivateBuyWidget(bool activate)
		{
			// True shows the buy pot and hides the play pot; false does the reverse.
			activePotBuy.SetActive(activate);
			activePotPlay.SetActive(!activate);
		}

		#endregion		
	}
}
