/*
 * Enumerates admin command kinds and their response codes, with unknown values at -1.
 */
namespace TaldaRio.AdminCommands
{
    public enum AdminCommandResponseType
    {
        /// <summary>
        /// Because unknown values are -1, an uninitialised field reads as Success or
        /// KillConnection, not as an unknown value.
        /// </summary>
        UnkownResponse = -1,
        Success = 0,
        Error = 1,
        NoAdminMenu = 2
    }

    public enum AdminCommandType
    {
        UnkownCommand = -1,
        KillConnection = 0,
        ToggleRemoteLogging = 1,
        GameCommand1 = 2,
        GameCommand2 = 3,
        GameCommand3 = 4,
        GameCommand4 = 5,
        GameCommand5 = 6,
        GameCommand6 = 7,
        GameCommand7 = 8,
        GameCommand8 = 9,
        GameCommand9 = 10,
        GameCommand10 = 11
    }
}
