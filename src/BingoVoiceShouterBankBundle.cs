/*
 * Bank bundle whose keys are only the bingo voice shout names.
 */
using Bingo.SFX;
using TaldaRio;
using TaldaRio.Extensions;

public class BingoVoiceShouterBankBundle : ShouterBankBundle
{
    protected override string[] GetBankKeys()
    {
        return typeof(BingoVoiceShouterKeys).EnumNames();
    }
}
