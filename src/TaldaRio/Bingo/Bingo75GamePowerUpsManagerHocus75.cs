/*
 * Groups the player's power-ups before the base update. Ids containing MARK_ share one group, ids
 * containing RANDOM_ share another, and every other id stands alone. Only the first entry of each
 * group is passed on, so each group fills one slot.
 */
using System.Collections.Generic;
using System.Linq;

namespace TaldaRio.Bingo {
	public class Bingo75GamePowerUpsManagerHocus75 : Bingo75GamePowerUpsManager {
		public override void UpdatePowerUps(List<Bingo75PlayerPowerUp> playerPowerUps, string state, bool waitingForPowerUp) {
			List<Bingo75PlayerPowerUp> l = new List<Bingo75PlayerPowerUp>();

			for (int i = 0; i < playerPowerUps.Count; ++i) {
				Bingo75PlayerPowerUp result = playerPowerUps[i];
				// MARK_ is tested first, so an id that contains both strings joins the MARK group.
				result.UpdateAlternativeUid(playerPowerUps[i].Uid.Contains("MARK_") ? "MARK_RANDOM_GROUP" : playerPowerUps[i].Uid.Contains("RANDOM_") ? "RANDOM_PRIZES_GROUP" : playerPowerUps[i].Uid);

				AddUnique(l, result);
			}

			base.UpdatePowerUps(l, state, waitingForPowerUp);
		}

		private bool AddUnique(List<Bingo75PlayerPowerUp> l, Bingo75PlayerPowerUp item) {
			bool unique = !l.Any<Bingo75PlayerPowerUp>((pow) => { return pow.AlternativeUid == item.AlternativeUid; });

			if (unique) {
				l.Add(item);
			}

			return unique;
		}
	}
}
