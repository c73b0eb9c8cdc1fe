/*
 * Wraps a player's status for one game. Cards, game id and used power-up ids are cached in
 * UpdateObject, while counters are read live. The player's power-ups are rebuilt from the data and
 * ordered using the matching room power-up definitions.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace TaldaRio.Bingo
{
	public class Bingo75PlayerStatus : SFSObjectWrapper<Bingo75PlayerStatus>
	{
		public Bingo75PlayerStatus(object obj, Dictionary<string, Bingo75PowerUp> roomPowerUps) : base(obj)
		{
			// Room definitions are applied once here; later room changes need another call to
			// UpdatePlayerPowerUps.
			UpdatePlayerPowerUps(roomPowerUps);
		}

		public int Step
		{
			get { return GetInt("step", 0); }
		}

		public List<Bingo75Card75> Cards { get; private set; }

		public long GameId { get; private set; }

		public List<Bingo75PlayerPowerUp> PlayerPowerUps { get; private set; }

		public string[] PowerUpsUsedUID { get; private set; }

		public int RequiredMarkToPowerUp
		{
			get { return GetInt("requiredMarkToPowerUp", 0); }
		}

		public int MarkedToPowerUp
		{
			get { return GetInt("markedToPowerUp", 0); }
		}

		public int MarkedToPowerUpMultiplier
		{
			// Defaults to 1, not 0, when the key is absent.
			get { return GetInt("markedToPowerUpMultiplier", 1); }
		}

		public Bingo75Error Error { get; private set; }

		public override void UpdateObject()
		{
			base.UpdateObject();
			Cards = SFSObjectWrapper<Bingo75Card75>.CreateFromArray(GetCollection("cards", new SFSArray()));
			GameId = GetLong("gameId", 0);
			PowerUpsUsedUID = GetStringArray("powerUpsUsedUID", new string[] { });

			Error = null;
		}

		public void ResetPlayerStatus()
		{
			// Clears the existing list in place, so anyone holding Cards sees it empty too.
			Cards.Clear();
			GameId = 0;
			Error = null;
		}

		public void UpdateError(Bingo75Error error)
		{
			Error = error;
		}

		public void UpdatePlayerPowerUps(Dictionary<string, Bingo75PowerUp> roomPowerUps)
		{
			PlayerPowerUps = SFSObjectWrapper<Bingo75PlayerPowerUp>.CreateFromArray(GetCollection("playerPowerUps", new SFSArray()));
			// A player power-up whose uid has no room entry, or whose entry is null, keeps order 0
			// and so sorts ahead of ordered ones.
			if (PlayerPowerUps.Count > 0 && roomPowerUps != null)
			{
				for (var i = 0; i < PlayerPowerUps.Count; i++)
				{
					var playerPowerUp = PlayerPowerUps[i];
					Bingo75PowerUp roomPowerUp;
					if (roomPowerUps.TryGetValue(playerPowerUp.Uid, out roomPowerUp) && roomPowerUp != null)
					{
						PlayerPowerUps[i].SetOrderPowerUp(roomPowerUp.OrderPowerUp);
					}
				}
			}
			// Sorts ascending by order; List.Sort is not stable, so power-ups with equal order may
			// change relative position.
			PlayerPowerUps.Sort((a, b) => a.OrderPowerUp.CompareTo(b.OrderPowerUp));
		}
	}
}
