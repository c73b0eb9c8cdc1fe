/*
 * Parses one prize's winner announcement from a SmartFox object into read-only properties,
 * defaulting to zero or empty arrays when a key is missing. The prize number is mapped into the
 * shared Type enum, with an offset for tombola rooms. BingoUserGameAchievements reads IdWinners
 * and NumCardsWinners together by the same position.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Managers;
using Sfs2X.Util;
using TaldaRio.Extensions;


public class BingoWinners
{

    public enum Type
    {
        Line = 0,
        DoubleLine = 1,
        Bingo = 2,
        Duplo = 3,
        Terna = 4,
        Cuarta = 5,
        Quinta = 6,
        Tombola = 7,
        Tombolino = 8
    }

    public BingoWinners(ISFSObject data, BingoGameClient.BingoGameMode roomType)
    {
        CoinsPerCard = data.GetLong("prizeAmountPerPlayerCard", 0);
        PointsPerCard = data.GetLong("pointsPerPlayer", 0);
        Ball = data.GetInt("ballNumber", 0);
        NickWinners = data.GetStringArray("playersNicks", new string[]{});
        BallPosition = data.GetInt("ballPosition", 0);
        LevelWinners = data.GetIntArray("playersLevels", new int[]{});
        var sfsArray = data.GetByteArray("playersNumCardsAwarded", null);
        // A missing byte array yields an empty array instead of null.
        NumCardsWinners = sfsArray == null ? new byte[]{} : sfsArray.Bytes;
        RoomType = roomType;
        // In tombola rooms the raw prize number is shifted by 3: raw 0 becomes Duplo (3), raw 4
        // Tombola (7) and raw 5 Tombolino (8); in other rooms raw 2 stays Bingo.
        PriceType = (BingoWinners.Type)(data.GetInt("prize", 0) + (roomType == BingoGameClient.BingoGameMode.TOMBOLA ? 3 : 0));
        IdWinners = data.GetLongArray("playersIds", new long[]{});
        SuperBingoCoinsPerCard = data.GetLong("superBingoPerPlayerCard", 0);
        SuperBingoCoins = data.GetLong("superBingo", 0);
    }

    public long CoinsPerCard { get; private set; }

    public long PointsPerCard { get; private set; }

    public int Ball { get; private set; }

    public int BallPosition { get; private set; }

    public string[] NickWinners { get; private set; }

    public int[] LevelWinners { get; private set; }

    public byte[] NumCardsWinners { get; private set; }

    public Type PriceType { get; private set; }

    public BingoGameClient.BingoGameMode RoomType { get; private set; }

    public long[] IdWinners { get; private set; }
    
    public long SuperBingoCoinsPerCard { get; private set; }

    public long SuperBingoCoins { get; private set; }

    public override string ToString()
    {
        return string.Format("CoinsPerCard: {0}, PointsPerCard: {1}, Ball: {2}, BallPosition: {3}, NickWinners: {4}, LevelWinners: {5}, NumCardsWinners: {6}, PriceType: {7}, IdWinners: {8}", CoinsPerCard, PointsPerCard, Ball, BallPosition, NickWinners, LevelWinners, NumCardsWinners, PriceType, IdWinners);
    }
}
