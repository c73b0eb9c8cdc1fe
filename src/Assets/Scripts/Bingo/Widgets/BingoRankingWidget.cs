/*
 * Shows up to visiblePlayers ranked players, each in a PositionN child with a nickname label,
 * score label and avatar. Init caches and hides every slot, and UpdateRanking fills the first
 * entries and hides the rest.
 */
using TaldaRio;
using TaldaRio.Extensions;

namespace Assets.Scripts.Bingo.Widgets
{
	internal class BingoRankingWidget : Node
	{
		/// <summary>
		/// Read by Init, so Position0 to Position(visiblePlayers-1) must exist as children.
		/// </summary>
		public int visiblePlayers = 7;

		UnityEngine.Transform[] positions;
		tk2dTextMesh[] nicknameLabels;
		tk2dTextMesh[] scoreLabels;
		Avatar[] avatars;
		bool isInitialized;


		#region Public methods

		public void Init()
		{

			positions = new UnityEngine.Transform[visiblePlayers];
			nicknameLabels = new tk2dTextMesh[visiblePlayers];
			scoreLabels = new tk2dTextMesh[visiblePlayers];
            avatars = new Avatar[visiblePlayers];

			for (int i = 0; i < visiblePlayers; i++)
			{
				positions[i] = GetChildTransform("Position" + i);
				nicknameLabels[i] = GetChildLabel("Position" + i + "/LabelNickname");
				scoreLabels[i] = GetChildLabel("Position" + i + "/LabelScore");
				avatars[i] = GetChildAvatar("Position" + i + "/Avatar");
                positions[i].gameObject.SetActive(false);
			}

            isInitialized = true;
		}

		public void UpdateRanking(BingoBall.BingoBallRanking[] ranking)
		{
			// Ranking entries beyond visiblePlayers are not shown.
			for (int i = 0; i < visiblePlayers; i++)
            {
				if (i < ranking.Length)
				{
					UpdateRankingPlayer(i, ranking[i]);
				}
				else positions[i].gameObject.SetActive(false);
			}
		}

		void UpdateRankingPlayer(int index, BingoBall.BingoBallRanking rankingPlayer)
		{

			if (!isInitialized) return;

			positions[index].gameObject.SetActive(true);
			nicknameLabels[index].text = rankingPlayer.UserNickName;
			// Balls[0] is shown as the score; above 1 it uses the plural text, so 2 shows with
			// BingoGameScene.Numbers and 1 with BingoGameScene.Number.
			if (rankingPlayer.Balls[0] > 1)
			{
				scoreLabels[index].text = rankingPlayer.Balls[0] + " " + Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("BingoGameScene.Numbers");
			}
			else
			{
				scoreLabels[index].text = rankingPlayer.Balls[0] + " " + Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("BingoGameScene.Number");
			}
			InitAvatar(avatars[index], rankingPlayer.TalsavikId);
		}

		void InitAvatar(Avatar avatar, long talsavikId)
        {
			// The image is drawn one sorting order below the avatar's own object.
			avatar.InitImage(talsavikId, 0.34f, 0.34f, 0, UnityEngine.Vector2.zero, "UI", avatar.gameObject.GetSortingOrder() - 1);
		}
		#endregion
	}
}
