/// <summary>
/// Positions of the values in a player row array (ranking rows and friend rows share it).
/// </summary>
public static class RankInfo
{
    public enum Slot
    {
        NICK = 0,
        LEVEL = 1,
        POINTS = 2,
        CURRENCY_COLLECTED = 3,
        ONLINE = 4,
        SERVER = 5,
        ID = 6,
        PLATFORM_ID = 7,
        ROOM = 8,
        REAL_NAME = 9
    }
}
