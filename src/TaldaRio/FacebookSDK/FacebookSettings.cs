/*
 * Describes Facebook SDK configuration: fixed read-only values for the active app, plus settable
 * lists of app ids, labels, link schemes and tokens, with a selected index.
 */
using System.Collections.Generic;

namespace TaldaRio.FacebookSDK
{
    public interface IFacebookSettings
    {
        string AppId { get; }

        string ClientToken { get; }

        bool Cookie { get; }

        bool FrictionlessRequests { get; }

        bool Logging { get; }

        bool Status { get; }

        bool Xfbml { get; }

        List<string> AppIds { get; set; }

        List<string> AppLabels { get; set; }

        List<IUrlSchemes> AppLinkSchemes { get; set; }

        List<string> ClientTokens { get; set; }

        /// <summary>
        /// This is a plain int with a setter; no range against the lists is enforced here.
        /// </summary>
        int SelectedAppIndex { get; set; }
    }

    public interface IUrlSchemes
    {
        List<string> Schemes { get; set; }
    }
}
