/*
 * Builds a snapshot of the deep-link parameters in FacebookController.DeepLinkArgs, reading each
 * field once by its key in GetCurrent. Promo and FriendLink can be replaced afterwards through
 * their setters, and the caller sets SentToSFS, which starts false.
 */
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using UnityEngine;

namespace TaldaRio.Connection
{
    public class DeepLink
    {
        public bool SentToSFS { get; set; }

        public string Promo { get; private set; }
        public string Affiliate { get; private set; }
        public string Match { get; private set; }
        public string FriendLink { get; private set; }

		public string Brand { get; private set; }
		public string PsCampaign { get; private set; }

        public static DeepLink GetCurrent()
        {
            var link = new DeepLink();

            // Affiliate is the only field with a fallback: when the psAffiliate lookup yields
            // null, PreinstallTracking.Affiliate is used instead.
            link.Affiliate = FacebookController.DeepLinkArgs.NullChain( d => d.GetOrDefault<string, string>("psAffiliate") ) ??
                             PreinstallTracking.Affiliate;

            link.Promo = FacebookController.DeepLinkArgs.NullChain( d => d.GetOrDefault<string, string>("psPromo") );
            link.Match = FacebookController.DeepLinkArgs.NullChain( d => d.GetOrDefault<string, string>("psMatch") );
            link.FriendLink = FacebookController.DeepLinkArgs.NullChain(d => d.GetOrDefault<string, string>("psFriendLink"));

			link.Brand = FacebookController.DeepLinkArgs.NullChain(d => d.GetOrDefault<string, string>("brand"));
			link.PsCampaign = FacebookController.DeepLinkArgs.NullChain(d => d.GetOrDefault<string, string>("psCampaign"));

            // A new object is built on each call, so every snapshot starts unsent whatever earlier
            // instances recorded.
            link.SentToSFS = false;

            return link;
        }

        public void SetPromo(string promo)
        {
            Promo = promo;
        }

        public void SetFriendLink(string friendLink)
        {
            FriendLink = friendLink;
        }
    }
}
