/*
 * Shows one paytable row: up to three symbol sprites and the payout multiplier.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Minigames
{
    public class MinigameSlotsCombinationWidget : Node
    {
        public void Init(int[] symbols, float multiplier)
        {
            for(int i = 0; i < 3; i++)
            {
                tk2dSprite symSprite = GetChildSprite(string.Format("SpriteSymbol{0}", i));
                // A slot past the end of the array or with a negative symbol id is hidden, so
                // shorter combinations show fewer symbols.
                if (symbols != null && symbols.Length > i && symbols[i] >= 0)
                {
                    symSprite.SetSprite(string.Format("symbol{0}", symbols[i]));
                    symSprite.SetActive(true);
                }
                else
                {
                    symSprite.SetActive(false);
                }

            }
            // A multiplier of 2 shows as x2, and 1.5 shows as x1.5.
            GetChildLabel("LabelMultiplier").text = string.Format("x{0:G29}", multiplier);
        }
    }

}
