using UnityEngine;
using TaldaRio.Model.Match;
using TaldaRio.Extensions;

namespace TaldaRio.UI.Friends
{
	/// <summary>
	/// Match history row that shows a win or loss, the prize and up to four avatars.
	/// </summary>
	public class WidgetMatchLogBar : Button
	{
		[Header("WidgetMatchLogBar: Label Colors")]
		public Color WinColor;
		public Color LossColor;

		bool isLocalPlayerWinner;

		tk2dTextMesh labelTitle;
		tk2dTextMesh labelPriceAmount;

		tk2dSlicedSprite spriteTitleBar;

		tk2dSprite spriteGame;
		tk2dSprite versusIcon;

		GridLayout gridPrice;
		GridLayout gridLayout;

		[Header("WidgetMatchLogBar: BG Colors")]
		public Color[] SelectedColors = new Color[2];
		public Color[] LossColors = new Color[2];
		public Color[] WinColors = new Color[2];

		public Game GameInfo { get; private set; }

		readonly Avatar[] avatars = new Avatar[4];

		protected override void OnAwake()
		{
			base.OnAwake();

			labelTitle = GetChildLabel("LabelTitle");
			labelPriceAmount = GetChildLabel("LabelPriceAmount");

			spriteTitleBar = GetSlicedSprite("TitleBar");
			spriteGame = GetChildSprite("SpriteGameIcon");
			versusIcon = GetChildSprite("SpriteVersus");

			gridPrice = this.GetChildWidget<GridLayout>("GridPrice");
			gridLayout = this.GetChildWidget<GridLayout>("GridLayout");

			for (var i = 0; i < avatars.Length; i++)
				avatars[i] = GetChildAvatar("Avatar" + i);
		}

		public void Init(Game newGameInfo)
		{
			GameInfo = newGameInfo;

			isLocalPlayerWinner = IsLocalPlayerWinner();

			// Title, colours and the prize grid all follow whether the local player won coins.
			labelTitle.text = !isLocalPlayerWinner ? "Looser" : "Winner";
			labelPriceAmount.text = string.Format("{0}", newGameInfo.Coins);

			versusIcon.SetActive(GameInfo.GameConfig.Pairs);
			gridPrice.SetActive(isLocalPlayerWinner);

			spriteGame.SetSprite(string.Format("{0}", newGameInfo.VideoGame.Id));
			labelTitle.color = !isLocalPlayerWinner ? LossColor : WinColor;

			// Only avatars.Length avatars exist, so when a match has fewer players the loop hides
			// avatars counting down from the last slot, one per unused slot; extra players never
			// get an avatar.
			var missing = avatars.Length - GameInfo.UserGameCoinsList.Count;

			var currentAvatarIndex = avatars.Length - 1;

			// A reused bar shows again the slots an earlier, smaller match hid.
			for (var i = 0; i < avatars.Length; i++)
				avatars[i].SetActive(true);

			while (missing > 0)
			{
				// Indices above the last slot are clamped to it; with 2 players the loop hides
				// slots 3 and 2.
				int AvatarIndex = currentAvatarIndex <= avatars.Length - 1 ? currentAvatarIndex : avatars.Length - 1;

				avatars[AvatarIndex].SetActive(false);

				missing--;
				currentAvatarIndex--;
			}

			gridLayout.LayoutLater();

			// Resets the bar colours to the win or loss pair for this match.
			Unselect();
		}

		bool IsLocalPlayerWinner()
		{
			for (var i = 0; i < GameInfo.UserGameCoinsList.Count; i++)
			{
				var userCoins = GameInfo.UserGameCoinsList[i];
				var localId = GameClient.Instance.IdUser;

				if (userCoins.User.Id == localId)
				{
					// A win means the local player's WonCoins is above zero; a match without the
					// local player counts as a loss.
					return userCoins.WonCoins > 0;
				}
			}

			return false;
		}

		/// <summary>
		/// Index 0 colours the title bar and index 1 the bar background; the same holds for the win
		/// and loss arrays.
		/// </summary>
		public void Select()
		{
			spriteTitleBar.color = SelectedColors[0];

			GetComponent<tk2dSlicedSprite>().color = SelectedColors[1];
		}

		public void Unselect()
		{
			Color[] colors = !isLocalPlayerWinner ? LossColors : WinColors;

			spriteTitleBar.color = colors[0];
			GetComponent<tk2dSlicedSprite>().color = colors[1];
		}
	}
}
