/*
 * Extends the default game server settings definition by chaining registrations of the voices,
 * room, bingo game and bingo tips settings groups onto the definition the base returns.
 */
using TaldaRio;
using TaldaRio.Settings;

namespace Bingo.Settings
{
    public class BingoGameServerSettingsManager : ServerSettingsManager<BingoGameServerSettingsManager, DefaultGameServerSettings, DefaultGameServerSettingsChangedEvent>
    {
        protected override ISettingsDefinition InitializeDefinition(ISettingsDefinition Definition)
        {
            return base.InitializeDefinition(Definition).RegisterSettingsGroup<VoicesSettings>().RegisterSettingsGroup<RoomSettings>().RegisterSettingsGroup<BingoGameServerSettings>().RegisterSettingsGroup<BingoTipsServerSettings>();
        }
    }
}
