/*
 * Supplies the Bingo game's settings to the shared subsystem loader by returning the singleton
 * user-settings and game-server-settings managers from its two overrides.
 */
using Bingo.Settings;
using Bingo.SFX;

using TaldaRio;
using TaldaRio.Settings;
using TaldaRio.IOC;

namespace Bingo
{
	public class BingoSubsystemLoader : SubsystemLoader<BingoSubsystemLoader>
	{
		public BingoSubsystemLoader() {}
		
		protected override ISettingsManager LoadUserSettings()
		{
			return Singleton<BingoUserSettingsManager>.GetInstance();
		}

		protected override IServerSettingsManager LoadServerSettings()
		{
			return Singleton<BingoGameServerSettingsManager>.GetInstance();
		}
	}
}
