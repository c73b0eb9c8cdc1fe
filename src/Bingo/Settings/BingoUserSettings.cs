/*
 * Declares a persisted settings group of one-time tutorial flags, the change event for that group,
 * and the definition and manager it is registered through. Each flag pairs a private attributed
 * field with a static property. Reads go straight to the field. Writes go through SetProperty on
 * the shared Instance, with the field passed by reference and its name taken from a lambda, so the
 * group's own change handling sees every write.
 */
using TaldaRio;
using TaldaRio.Settings;

namespace Bingo.Settings
{
	/// <summary>
	/// This is the typed change event for the group, passed as the second type argument of
	/// SettingsGroup so that listeners receive the BingoUserSettings value.
	/// </summary>
	public class BingoUserSettingsChangedEvent : BaseSettingsChangedEvent<BingoUserSettings>
	{
		public BingoUserSettingsChangedEvent(string name, BingoUserSettings value) : base(name, value)
		{
		}
	}


	[Name("bingo"), Setting(true)]
	public class BingoUserSettings : SettingsGroup<BingoUserSettings, BingoUserSettingsChangedEvent>
	{

		/// <summary>
		/// Every flag below repeats this pattern, so a new flag needs a field, its HashableField
		/// attribute and a matching static property.
		/// </summary>
		[HashableField("betsTutorialShown", false, "BetsTutorialShown")]
		private bool betsTutorialShown;
		public static bool BetsTutorialShown
		{
			get
			{
				// Checks the instance field before touching Instance, so the flag reads as false
				// when no group instance exists yet.
				return instance != null && Instance.betsTutorialShown;
			}
			set
			{
				// The lambda supplies the field's name to SetProperty. It must name the same field
				// that is passed by ref, or the change is reported under the wrong name.
				Instance.SetProperty(Instance.GetPropertyName(s => s.betsTutorialShown), ref Instance.betsTutorialShown, value, false);
			}
		}

		[HashableField("lobbyTutorialShown", false, "LobbyTutorialShown")]
		private bool lobbyTutorialShown;
		public static bool LobbyTutorialShown
		{
			get
			{
				return instance != null && Instance.lobbyTutorialShown;
			}
			set
			{
				Instance.SetProperty(Instance.GetPropertyName(s => s.lobbyTutorialShown), ref Instance.lobbyTutorialShown, value, false);
			}
		}

		[HashableField("luckBallTutorialShown", false, "LuckBallTutorialShown")]
		private bool luckBallTutorialShown;
		public static bool LuckBallTutorialShown
		{
			get
			{
				return instance != null && Instance.luckBallTutorialShown;
			}
			set
			{
				Instance.SetProperty(Instance.GetPropertyName(s => s.luckBallTutorialShown), ref Instance.luckBallTutorialShown, value, false);
			}
		}

		[HashableField("exitGameTutorialShown", false, "ExitGameTutorialShown")]
		private bool exitGameTutorialShown;
		public static bool ExitGameTutorialShown
		{
			get
			{
				return instance != null && Instance.exitGameTutorialShown;
			}
			set
			{
				Instance.SetProperty(Instance.GetPropertyName(s => s.exitGameTutorialShown), ref Instance.exitGameTutorialShown, value, false);
			}
		}

		[HashableField("giftCardsTutorialShown", false, "GiftCardsTutorialShown")]
		private bool giftCardsTutorialShown;
		public static bool GiftCardsTutorialShown
		{
			get
			{
				return instance != null && Instance.giftCardsTutorialShown;
			}
			set
			{
				Instance.SetProperty(Instance.GetPropertyName(s => s.giftCardsTutorialShown), ref Instance.giftCardsTutorialShown, value, false);
			}
		}

		[HashableField("dailyBonusTutorialShown", false, "DailyBonusTutorialShown")]
		private bool dailyBonusTutorialShown;
		public static bool DailyBonusTutorialShown
		{
			get
			{
				return instance != null && Instance.dailyBonusTutorialShown;
			}
			set
			{
				Instance.SetProperty(Instance.GetPropertyName(s => s.dailyBonusTutorialShown), ref Instance.dailyBonusTutorialShown, value, false);
			}
		}

		[HashableField("extraBonusTutorialShown", false, "ExtraBonusTutorialShown")]
		private bool extraBonusTutorialShown;
		public static bool ExtraBonusTutorialShown
		{
			get
			{
				return instance != null && Instance.extraBonusTutorialShown;
			}
			set
			{
				Instance.SetProperty(Instance.GetPropertyName(s => s.extraBonusTutorialShown), ref Instance.extraBonusTutorialShown, value, false);
			}
		}

		[HashableField("superBingoTutorialShown", false, "SuperBingoTutorialShown")]
		private bool superBingoTutorialShown;
		public static bool SuperBingoTutorialShown
		{
			get
			{
				return instance != null && Instance.superBingoTutorialShown;
			}
			set
			{
				Instance.SetProperty(Instance.GetPropertyName(s => s.superBingoTutorialShown), ref Instance.superBingoTutorialShown, value, false);
			}
		}
	}

	public class BingoUserSettingsDefinition : UserSettingsDefinition
	{
		/// <summary>
		/// Base settings are set up first, and then this group is added to the definition that the
		/// manager below is bound to.
		/// </summary>
		protected override void InitializeSettings()
		{
			base.InitializeSettings();
			RegisterSettingsGroup<BingoUserSettings>();
		}
	}


	/// <summary>
	/// The body is empty; all behaviour comes from the generic base, bound here to the bingo
	/// definition.
	/// </summary>
	public class BingoUserSettingsManager : UserSettingsManager<BingoUserSettingsManager, BingoUserSettingsDefinition>
	{

	}
}
