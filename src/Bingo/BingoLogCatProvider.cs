/*
 * Gives the logging system the Bingo log category enum, turns the Game category on by default, and
 * appends a Bingo75 log profile to the base profiles.
 */
using TaldaRio;
using System.Collections.Generic;
using static TaldaRio.Utils;

namespace Bingo
{
	public class BingoLogCatProvider : LogCatProvider
	{
		public const string BINGO75_PROFILE = "Bingo75";

		public override System.Type GetEnumCategories() {
			return typeof(BingoLogCategories);
		}

		/// <summary>
		/// The Game category is logged by default; all others fall back to the base rule.
		/// </summary>
		public override bool IsDefaultEnabled(System.Enum category) {
			var enumCategory = (BingoLogCategories)category;
			switch (enumCategory) {
			case BingoLogCategories.Game:
				return true;
			}
			return base.IsDefaultEnabled (category);
		}

		public override List<TaldaRio.Settings.DebugUserSettings.LogProfile> CreateProfiles()
		{
			var profiles = base.CreateProfiles();
			profiles.Add(
				TaldaRio.Settings.DebugUserSettings.LogProfile.CreateProfile(BINGO75_PROFILE, new List<string>() { "bingo.bingologcategories.bingo75" }, true)
			);

			return profiles;
		}	
	}
}
