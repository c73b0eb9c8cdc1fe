/*
 * A pooled scroll list that renders MatchListingProvider items as WidgetMatchListingRow elements.
 */
namespace TaldaRio.MatchListing
{
    [UI.UIWidget(null, null, false, true)]
    public class WidgetMatchListingList : UI.ScrollListPooled<MatchListingProvider, WidgetMatchListingRow>
    {
    }
}
