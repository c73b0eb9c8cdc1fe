/*
 * A typed list provider of MatchListing items, created empty with an optional capacity or from an
 * existing list.
 */
namespace TaldaRio.MatchListing
{
    public class MatchListingProvider : UI.UITypes.ListDataProvider<MatchListing>
    {
        public MatchListingProvider(int capacity = 0) : base(capacity)
        {
        }

        public MatchListingProvider(System.Collections.Generic.List<MatchListing> rooms) : base(rooms)
        {
        }
    }
}
