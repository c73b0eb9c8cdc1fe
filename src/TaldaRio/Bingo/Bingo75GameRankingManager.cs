/*
 * Drives the ranking panel of a 75-ball bingo game. OnAwake looks up the child widgets and builds
 * three position widgets and one special widget from a loaded prefab. Each UpdateRanking call then
 * pushes one game status into those widgets, the pattern widgets, the multiplier bar and the prize
 * labels. Prize values are cached and re-read only when the status differs from the cache or the
 * game is NEW. calledBingos records how many bingos have already been shouted, so each new one
 * plays a sound and lowers the remaining counter once. UpdateSpecial swaps the normal and special
 * panels, instantly on the first call and with a slide after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bingo.SFX;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Bingo
{
	internal class Bingo75GameRankingManager: Node
	{
		public static readonly int MAX_USERS = 3;

		/// <summary>
		/// Total time shared by one batch of shouts; PlayBingoSounds divides it by the batch size,
		/// so a batch of 4 gives each shout 0.25.
		/// </summary>
		private const float MAX_BINGO_SOUND_DURATION = 1f;

		/// <summary>
		/// Resource name of the per-position widget prefab; if StringUtils.IsValid rejects it,
		/// InitRanking builds nothing and rankingUsersList stays empty.
		/// </summary>
		public string Bingo75GameRankingUserWidget;

		public ParticleSystem OnRemainingBingoChangedEffect;

		/// <summary>
		/// When true, spriteSpecial stays active even outside a special round.
		/// </summary>
		public bool SpecialAlwaysVisible;

		private Bingo75GamePatternsWidget widgetPatterns;

		private GameObject rankingNormal;

		private GameObject rankingSpecial;

		private Transform widgetStartPosition;

		private Transform widgetEndPosition;

		private Transform widgetPatternNormalPosition;

		private Transform widgetPatternSpecialPosition;

		/// <summary>
		/// Holds one widget per winner position, in order, so index i shows gameStatus.Winners[i].
		/// </summary>
		private List<Bingo75GameRankingUserWidget> rankingUsersList;

		private tk2dTextMesh labelRemainingBingos;

		private tk2dTextMesh labelBingoPrize;

		private tk2dSprite spriteBingoCurrency;

		private tk2dSprite spriteSpecial;

		private tk2dTextMesh labelSpecialPrize;

		private tk2dSprite spriteSpecialCurrency;

		private tk2dTextMesh labelSpecialNum;

		private Bingo75GameRankingUserWidget rankingUsersSpecial;

		private tk2dSprite spriteSpecialSpecial;

		private tk2dTextMesh labelSpecialSpecialPrize;

		private tk2dSprite spriteSpecialSpecialCurrency;

		private tk2dTextMesh labelSpecialSpecialNum;

		private Bingo75GamePatternsWidget widgetPatternsBingoDouble;

		private tk2dTextMesh labelBingoDoublePrize;

		private tk2dSprite spriteBingoDoubleCurrency;

		private Bingo75GamePatternsWidget widgetPatternsBingoJackpot;

		private tk2dTextMesh labelBingoJackpotPrize;

		private tk2dSprite spriteBingoJackpotCurrency;

		private tk2dTextMesh labelMultiplierValue;

		private ProgressBar progressBarMultiplier;

		private GameObject spriteMultiplierFixed;

		/// <summary>
		/// Number of bingos already shouted and counted down in labelRemainingBingos; comparing it
		/// with the status count reveals the new ones.
		/// </summary>
		private int calledBingos = 0;

		private int maxBingos = 0;

		private long bingoPrize = 0;

		private long bingoDoublePrize = 0;

		private long bingoJackpotPrize = 0;

		private long specialBingoPrize = 0;

		private bool specialRound = false;

		/// <summary>
		/// Last text written to labelRemainingBingos, so the label blinks only when the number
		/// actually changes.
		/// </summary>
		private string previousRemainingBingos;

		/// <summary>
		/// Stays false until the first RefreshState, which forces that refresh on the first update.
		/// </summary>
		private bool initialized = false;

		/// <summary>
		/// Null until UpdateSpecial first runs; null selects the instant layout path instead of the
		/// animation.
		/// </summary>
		private bool? wasSpecial;

		private NodeAction rankingManagerAnimation;

		/// <summary>
		/// -1 until RefreshState copies it from a status; the special-number labels are written
		/// only while it is positive.
		/// </summary>
		private int maxBallToSpecialPrize = -1;

		public long BingoPrice
		{
			get
			{
				return bingoPrize;
			}
		}

		public int MaxBingos
		{
			get
			{
				return maxBingos;
			}
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			widgetPatterns = GetChildWidget<Bingo75GamePatternsWidget>("WidgetPatterns");
			rankingNormal = GetChildGameObject("RankingNormal");
			rankingSpecial = GetChildGameObject("RankingSpecial");
			widgetStartPosition = GetChildTransform("WidgetStartPosition");
			widgetEndPosition = GetChildTransform("WidgetEndPosition");
			widgetPatternNormalPosition = GetChildTransform("WidgetPatternNomal");
			widgetPatternSpecialPosition = GetChildTransform("WidgetPatternSpecial");
			rankingUsersList = new List<Bingo75GameRankingUserWidget>();
			labelRemainingBingos = GetChildLabel("LabelRemainingBingos");
			labelBingoPrize = GetChildLabel("LabelBingoPrize");
			spriteBingoCurrency = GetChildSprite("SpriteBingoCurrency");
			spriteSpecial = GetChildSprite("SpriteSpecial");
			labelSpecialPrize = GetChildLabel("LabelSpecialPrize");
			spriteSpecialCurrency = GetChildSprite("SpriteSpecialCurrency");
			labelSpecialNum = GetChildLabel("LabelSpecialNum");
			spriteSpecialSpecial = GetChildSprite("SpriteSpecialSpecial");
			labelSpecialSpecialPrize = GetChildLabel("LabelSpecialSpecialPrize");
			spriteSpecialSpecialCurrency = GetChildSprite("SpriteSpecialSpecialCurrency");
			labelSpecialSpecialNum = GetChildLabel("LabelSpecialSpecialNum");
			widgetPatternsBingoDouble = GetChildWidget<Bingo75GamePatternsWidget>("WidgetPatternsBingoDouble");
			labelBingoDoublePrize = GetChildLabel("LabelBingoDoublePrize");
			spriteBingoDoubleCurrency = GetChildSprite("SpriteBingoDoubleCurrency");
			widgetPatternsBingoJackpot = GetChildWidget<Bingo75GamePatternsWidget>("WidgetPatternsBingoJackpot");
			labelBingoJackpotPrize = GetChildLabel("LabelBingoJackpotPrize");
			spriteBingoJackpotCurrency = GetChildSprite("SpriteBingoJackpotCurrency");
			labelMultiplierValue = GetChildLabel("LabelMultiplierValue");
			progressBarMultiplier = GetChildWidget<ProgressBar>("ProgressBarMultiplier");
			spriteMultiplierFixed = GetChildGameObject("SpriteMultiplierFixed");
			// Runs last because its UpdateSpecial(false) call positions rankingNormal,
			// rankingSpecial and widgetPatterns, which are looked up above.
			InitRanking();
		}

		private void InitRanking()
		{
			// Without a prefab name no widgets are built and UpdateSpecial is not called here, so
			// wasSpecial stays null.
			if (!StringUtils.IsValid(this.Bingo75GameRankingUserWidget))
			{
				return;
			}
			GameObject widgetTemplate = null;
			// The instantiation below reads widgetTemplate as soon as Load returns, so the load
			// callback must have run by then.
			PrefabSpawner.Load(BingoGameClient.GenerateResourcePath(this.Bingo75GameRankingUserWidget), BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), delegate(GameObject obj)
			{
				widgetTemplate = obj;
			});
			for (int i = 0; i < 3; i++)
			{
				// Anchors are numbered from 1, so i = 0 uses VirtualUserPosition1.
				GameObject childGameObject = GetChildGameObject("VirtualUserPosition{0}".Fmt(i + 1));
				Bingo75GameRankingUserWidget userWidget = PrefabSpawner.Instantiate(widgetTemplate, childGameObject.transform).GetComponent<Bingo75GameRankingUserWidget>();
				rankingUsersList.Add(userWidget);
			}
			GameObject specialChildGameObject = GetChildGameObject("VirtualUserSpecialPosition");
			rankingUsersSpecial = PrefabSpawner.Instantiate(widgetTemplate, specialChildGameObject.transform).GetComponent<Bingo75GameRankingUserWidget>();
			// wasSpecial is still null here, so this takes the instant path and shows the normal
			// panel.
			UpdateSpecial(false);
		}

		/// <summary>
		/// Refreshes the whole panel from one status snapshot in this order: position winners,
		/// special winner, the three pattern sets, the multiplier, then prizes and bingo sounds.
		/// </summary>
		public void UpdateRanking(Bingo75GameStatus gameStatus, List<Bingo75Pattern> patterns, List<Bingo75Pattern> patternsDouble, List<Bingo75Pattern> patternsJackpot, int cardsMultiplier, string[] playerPowerUpsUsed)
		{
			List<List<Bingo75Winner>> winners = gameStatus.Winners;
			for (int i = 0; i < 3; i++)
			{
				// Positions beyond the reported winner groups get null, which the widget treats as
				// empty.
				List<Bingo75Winner> positionWinners = ((i < winners.Count) ? winners[i] : null);
				// Positions without an entry default to x1; with two multipliers, positions 0 and
				// 1 use them and position 2 shows x1.
				int multiplier = ((gameStatus.MultipliersPerWinnerPosition.Length <= i) ? 1 : gameStatus.MultipliersPerWinnerPosition[i]);
				rankingUsersList[i].UpdateWinners(multiplier, positionWinners);
			}
			// Only the first group of special winners is shown, and passing -1 leaves that
			// widget's multiplier label empty.
			List<Bingo75Winner> source = ((gameStatus.WinnersSpecial != null && gameStatus.WinnersSpecial.Count > 0) ? gameStatus.WinnersSpecial[0] : null);
			rankingUsersSpecial.UpdateWinners(-1, source);
			UpdatePatterns(widgetPatterns, patterns);
			// The double and jackpot patterns show as disabled once their called count reaches the
			// maximum.
			UpdatePatterns(widgetPatternsBingoDouble, patternsDouble, gameStatus.CalledDoubleBingos < gameStatus.MaxDoubleBingos);
			UpdatePatterns(widgetPatternsBingoJackpot, patternsJackpot, gameStatus.CalledJackpotBingos < gameStatus.MaxJackpotBingos);
			if (progressBarMultiplier != null)
			{
				UpdateMultiplier(gameStatus, cardsMultiplier, playerPowerUpsUsed);
			}
			UpdateBingoPrizes(gameStatus);
		}

		private void UpdateMultiplier(Bingo75GameStatus gameStatus, int cardsMultiplier, string[] playerPowerUpsUsed)
		{
			// With the fixed power-up the label shows cardsMultiplier and the progress bar is left
			// as it was; otherwise GetMultiplier sets both.
			bool usedFixedMultiplier = HasUsedPowerUpMultiplier(playerPowerUpsUsed);
			spriteMultiplierFixed.SetActive(usedFixedMultiplier);
			labelMultiplierValue.text = ((!usedFixedMultiplier) ? GetMultiplier(gameStatus).ToString() : cardsMultiplier.ToString());
		}

		private bool HasUsedPowerUpMultiplier(string[] playerPowerUpsUsed)
		{
			return playerPowerUpsUsed.Contains("FIXED_BALL_MULTIPLIER");
		}

		/// <summary>
		/// Takes the first pair whose ball limit (First) is at or above the thrown-ball count and
		/// fills the bar by progress within that band. With pairs (10,5),(20,3) and 14 balls, the
		/// first pair is skipped and previousLimit becomes 10; the second gives (14-10)/(20-10) =
		/// 0.4 and returns 3. Past the last limit, or with no pairs, it returns 1 and leaves the
		/// bar alone.
		/// </summary>
		private int GetMultiplier(Bingo75GameStatus gameStatus)
		{
			int length = gameStatus.ThrownBalls.Length;
			if (gameStatus.PrizeMultipliersPerBallPosition != null && gameStatus.PrizeMultipliersPerBallPosition.Count > 0)
			{
				int previousLimit = 0;
				for (int i = 0; i < gameStatus.PrizeMultipliersPerBallPosition.Count; i++)
				{
					Pair<int, int> pair = gameStatus.PrizeMultipliersPerBallPosition[i];
					if (pair.First >= length)
					{
						float progress = (float)(length - previousLimit) / (float)(pair.First - previousLimit);
						progressBarMultiplier.SetProgress(progress);
						return pair.Second;
					}
					previousLimit = pair.First;
				}
			}
			return 1;
		}

		private void UpdatePatterns(Bingo75GamePatternsWidget patternsWidget, List<Bingo75Pattern> patterns, bool enabled = true)
		{
			// Null widgets are skipped, so layouts without a double or jackpot pattern widget
			// still update.
			if (patternsWidget != null)
			{
				patternsWidget.UpdatePatterns(patterns, enabled);
			}
		}

		public void UpdateSpecial(bool special)
		{
			// A call with the current state does nothing, so it is cheap to call on every update.
			if (wasSpecial.HasValue && wasSpecial.Value == special)
			{
				return;
			}
			// Stops a transition that is still running so two animations don't move the same
			// transforms at once.
			if (rankingManagerAnimation != null)
			{
				StopAction(rankingManagerAnimation);
			}
			if (!wasSpecial.HasValue)
			{
				rankingNormal.transform.localPosition = ((!special) ? Vector3.zero : widgetStartPosition.localPosition);
				rankingSpecial.transform.localPosition = ((!special) ? widgetStartPosition.localPosition : Vector3.zero);
				// Patterns use scale 0.5 in the normal layout and 0.8 in the special one, the same
				// values the animated branch targets.
				float patternScale = ((!special) ? 0.5f : 0.8f);
				widgetPatterns.transform.localScale = new Vector3(patternScale, patternScale, patternScale);
				widgetPatterns.transform.localPosition = ((!special) ? widgetPatternNormalPosition.localPosition : widgetPatternSpecialPosition.localPosition);
				rankingNormal.SetActive(!special);
				rankingSpecial.SetActive(special);
			}
			else
			{
				NodeActionParallel nodeActionParallel = NodeActionParallel.Create();
				// leavingPanel is the panel leaving and arrivingPanel the one arriving. Both stay
				// active while they slide past each other over 0.5s.
				GameObject leavingPanel = ((!special) ? rankingSpecial : rankingNormal);
				GameObject arrivingPanel = ((!special) ? rankingNormal : rankingSpecial);
				leavingPanel.SetActive(true);
				arrivingPanel.SetActive(true);
				// The arriving panel starts from widgetStartPosition and slides to the origin
				// while the leaving panel slides to widgetEndPosition.
				arrivingPanel.transform.localPosition = widgetStartPosition.localPosition;
				// When both moves finish, the arriving panel is snapped to the origin and the
				// leaving one is deactivated.
				nodeActionParallel.Add(NodeActionParallel.Create(NodeActionMoveTo.Create(0.5f, Vector2.zero).SetTargetObject(arrivingPanel), NodeActionMoveTo.Create(0.5f, widgetEndPosition.localPosition).SetTargetObject(leavingPanel)).OnEnd(delegate
				{
					((!special) ? rankingNormal : rankingSpecial).transform.localPosition = Vector3.zero;
					rankingNormal.SetActive(!special);
					rankingSpecial.SetActive(special);
				}));
				// The patterns widget moves and scales over 0.25s, and switches its own special
				// look only after the scale finishes.
				nodeActionParallel.Add(NodeActionParallel.Create(NodeActionMoveTo.Create(0.25f, (!special) ? widgetPatternNormalPosition.localPosition : widgetPatternSpecialPosition.localPosition), NodeActionScaleTo.Create(0.25f, (!special) ? 0.5f : 0.8f).OnEnd(delegate
				{
					widgetPatterns.UpdateSpecial(special);
				})).SetTargetObject(widgetPatterns));
				rankingManagerAnimation = nodeActionParallel;
				RunAction(rankingManagerAnimation);
			}
			// Recorded even while the animation is still running, so a call during the transition
			// is compared against the target state.
			wasSpecial = special;
		}

		private void UpdateBingoPrizes(Bingo75GameStatus gameStatus)
		{
			string state = gameStatus.State;
			// Refresh comes first: outside NEW and PLAYING_ALLOW_PLAYERS it sets calledBingos to
			// the status count, so no shouts play on an update that refreshes.
			if (ShouldRefreshState(gameStatus))
			{
				RefreshState(gameStatus);
			}
			if (ShouldPlayBingoSounds(state))
			{
				PlayBingoSounds(gameStatus);
			}
			// Stores the status count so the next update shouts only bingos called after this one.
			calledBingos = gameStatus.CalledBingos;
		}

		private bool ShouldPlayBingoSounds(string gameState)
		{
			return gameState.Equals("PLAYING") || gameState.Equals("PLAYING_ALLOW_PLAYERS") || gameState.Equals("PLAYING_END_BINGOS") || gameState.Equals("SPECIAL_ROUND");
		}

		private bool ShouldRefreshState(Bingo75GameStatus gameStatus)
		{
			// Any change in the cached limit, prizes or special flag triggers a refresh, and a NEW
			// game always does.
			return !initialized || gameStatus.State.Equals("NEW") || maxBingos != gameStatus.MaxBingos || bingoPrize != gameStatus.BingoPrize || bingoDoublePrize != gameStatus.DoubleBingoPrize || bingoJackpotPrize != gameStatus.JackpotBingoPrize || specialBingoPrize != gameStatus.BingoSpecialPrize || specialRound != gameStatus.SpecialRound;
		}

		private void RefreshState(Bingo75GameStatus gameStatus)
		{
			maxBingos = gameStatus.MaxBingos;
			bingoPrize = gameStatus.BingoPrize;
			bingoDoublePrize = gameStatus.DoubleBingoPrize;
			bingoJackpotPrize = gameStatus.JackpotBingoPrize;
			specialBingoPrize = gameStatus.BingoSpecialPrize;
			specialRound = gameStatus.SpecialRound;
			maxBallToSpecialPrize = gameStatus.MaxBallToSpecialPrize;
			// In these states the counter resets to 0, so the label shows the full maxBingos.
			if (gameStatus.State.Equals("NEW") || gameStatus.State.Equals("PLAYING_ALLOW_PLAYERS"))
			{
				calledBingos = 0;
			}
			else
			{
				calledBingos = gameStatus.CalledBingos;
			}
			// With maxBingos 10 and calledBingos 3 the label shows 7; a negative result is clamped
			// to 0.
			UpdateRemainingBingoLabels(maxBingos - calledBingos);
			UpdateRankingSprites(gameStatus);
			initialized = true;
		}

		private void PlayBingoSounds(Bingo75GameStatus gameStatus)
		{
			// No new bingos means no sound; this also covers a status count lower than the stored
			// one.
			if (calledBingos >= gameStatus.CalledBingos)
			{
				return;
			}
			// Caps the shouts at the bingos still left under MaxBingos: stored 5, status 9 and max
			// 7 give min(4, 2) = 2 shouts of 0.5 each.
			int shoutCount = Mathf.Min(gameStatus.CalledBingos - calledBingos, gameStatus.MaxBingos - calledBingos);
			for (int i = 1; i <= shoutCount; i++)
			{
				// Each shout's callback emits one particle and lowers the label by one, so the
				// counter steps down with the sounds instead of jumping.
				Bingo75SFX.PlayBingo(GetBingoShoutIndex(i), MAX_BINGO_SOUND_DURATION / shoutCount, delegate
				{
					if ((bool)OnRemainingBingoChangedEffect)
					{
						OnRemainingBingoChangedEffect.Emit(1);
					}
					DecrementRemainingBingos();
				});
			}
		}

		/// <summary>
		/// Numbers bingos from 1. Bingos 1-3 use indices 1-3, the last four up to maxBingos use
		/// 4-7, and all others use 0. With maxBingos 10, bingo 7 gives 4, bingo 10 gives 7 and
		/// bingos 4-6 give 0. The first rule wins when the two ranges overlap.
		/// </summary>
		private int GetBingoShoutIndex(int indexInBatch)
		{
			int bingoNumber = calledBingos + indexInBatch;
			if (bingoNumber < 4)
			{
				return bingoNumber;
			}
			if (bingoNumber > maxBingos - 4)
			{
				int positionInLastFour = 4 - (maxBingos - bingoNumber);
				return 3 + positionInLastFour;

			}
			return 0;
		}

		private void DecrementRemainingBingos()
		{
			// Reads the current number back from the label. The first update always refreshes and
			// writes an integer there before any shout can run.
			int remainingBingos = int.Parse(labelRemainingBingos.text) - 1;
			UpdateRemainingBingoLabels(remainingBingos);
		}

		private void UpdateRemainingBingoLabels(int remainingBingos)
		{
			if (remainingBingos < 0)
			{
				remainingBingos = 0;
			}
			labelRemainingBingos.text = remainingBingos.ToString();

			// Restarts the blink only when the shown number changes, and stops any blink already
			// running.
			if (!labelRemainingBingos.text.Equals(previousRemainingBingos))
			{
				previousRemainingBingos = labelRemainingBingos.text;
				NodeAction action = NodeActionBlink.Create(0.5f, 1f).SetNumRepeats(3);
				Node orAddComponent = labelRemainingBingos.GetOrAddComponent<Node>();
				orAddComponent.StopAllActions();
				orAddComponent.RunAction(action);
			}
			// The prize labels are rewritten on every call, including each single-step decrement.
			labelBingoPrize.text = bingoPrize.ToStringLocale();
			if (labelBingoDoublePrize != null)
			{
				labelBingoDoublePrize.text = bingoDoublePrize.ToStringLocale();
			}
			if (labelBingoJackpotPrize != null)
			{
				labelBingoJackpotPrize.text = bingoJackpotPrize.ToStringLocale();
			}
			labelSpecialPrize.text = (labelSpecialSpecialPrize.text = specialBingoPrize.ToStringLocale());
			if (labelSpecialNum != null && maxBallToSpecialPrize > 0)
			{
				labelSpecialNum.text = (labelSpecialSpecialNum.text = maxBallToSpecialPrize.ToString());
			}
		}

		private void UpdateRankingSprites(Bingo75GameStatus gameStatus)
		{
			// Any currency type other than "COINS" gets the credits icon.
			string iconCurrency = GetIconCurrency(gameStatus.BingoPrizeCurrencyType);
			string iconCurrency2 = GetIconCurrency(gameStatus.BingoSpecialPrizeCurrencyType);
			string sprite = ((!(gameStatus.BingoSpecialPrizeCurrencyType == "COINS")) ? "PrizeRoom_1" : "PrizeRoom_0");
			spriteBingoCurrency.SetSprite(iconCurrency);
			if (spriteBingoDoubleCurrency != null)
			{
				spriteBingoDoubleCurrency.SetSprite(GetIconCurrency(gameStatus.DoubleBingoPrizeCurrencyType));
			}
			if (spriteBingoJackpotCurrency != null)
			{
				spriteBingoJackpotCurrency.SetSprite(GetIconCurrency(gameStatus.JackpotBingoPrizeCurrencyType));
			}
			spriteSpecialCurrency.SetSprite(iconCurrency2);
			spriteSpecialSpecialCurrency.SetSprite(iconCurrency2);
			spriteSpecial.SetSprite(sprite);
			// Only spriteSpecial's visibility depends on the round; spriteSpecialSpecial keeps
			// whatever active state it has.
			spriteSpecial.SetActive(gameStatus.SpecialRound || SpecialAlwaysVisible);
			spriteSpecialSpecial.SetSprite(sprite);
		}

		private string GetIconCurrency(string type)
		{
			if (!(type == "COINS"))
			{
				return "iconCredits";
			}
			return "iconCoin";
		}
	}
}
