/*
 * Keys for spoken bingo shouts, from buying cards and game start to special rounds.
 */
namespace Bingo.SFX {

    public enum BingoVoiceShouterKeys {
        Bingo,
        BingoOther,
        BuyCards,
        StartSoon,
        Start,
        End,
        Balls,
        SpecialRound,
        WinSpecialRound,
        SpecialRoundEnd
    }
}
