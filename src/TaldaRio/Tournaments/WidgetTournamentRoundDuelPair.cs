/*
 * Pooled scroll-list row that shows one TournamentGamePair as two duel widgets. CacheUiElements
 * finds both duel children once and raises their sorting order above the parent's. UpdateElements
 * then pushes Game1 and Game2 into them on every data bind.
 */
using TaldaRio.Extensions;
using TaldaRio.UI;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Tournaments
{
    [UIWidget("UICoreLib", "Tournaments", false, false)]
    [UIWidgetPooled(false, false, 6, -1, GameObjectPool.PoolBehaviorType.AutoGrow)]
    public class WidgetTournamentRoundDuelPair : ScrollListPooledElement<TournamentGamePair>
    {
        private WidgetTournamentRoundDuel duel1;
        private WidgetTournamentRoundDuel duel2;

        protected override void CacheUiElements()
        {
            base.CacheUiElements();
            
            duel1 = GetChildWidget<WidgetTournamentRoundDuel>("WidgetTournamentRoundDuel1");
            duel2 = GetChildWidget<WidgetTournamentRoundDuel>("WidgetTournamentRoundDuel2");
            
            this.IncSortingOrderRecursively(gameObject.GetParentSortingOrder());
        }

        protected override void UpdateElements()
        {
            base.UpdateElements();
            
            duel1.Init(Data.Game1);
            // Game2 is null for the last pair when the game count is odd, and that hides the
            // second duel.
            duel2.Init(Data.Game2);
        }
    }
}
