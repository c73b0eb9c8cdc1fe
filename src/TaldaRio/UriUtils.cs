#region

using System;
using System.Collections.Generic;
using TaldaRio;
using UnityEngine;

#endregion

namespace TaldaRio
{
    public static class UriUtils
    {
        /// <summary>
        /// Fixed to false, so GetCDNUrl always returns the configured static content server
        /// address.
        /// </summary>
        public static bool UseStaticCDN { get { return false; } }
        public const string STATIC_CDN = "https://static2.talsavik.com";

        public static string GetCDNUrl()
        {
            return UseStaticCDN
                ? string.Format("{0}/{1}", STATIC_CDN, "pro")
                : Settings.DefaultGameServerSettings.Configuration.StaticContentServerUrl;
        }

        /// <summary>
        /// Returns null for null, empty or unparseable input and logs the parse error as a warning
        /// instead of throwing.
        /// </summary>
        public static Uri TryParseUri(string uri)
        {
            if (string.IsNullOrEmpty(uri)) return null;

            try
            {
                var url = new Uri(uri);
                return url;
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
            return null;
        }

        /// <summary>
        /// Matches the bare domain and any subdomain, but not look-alikes such as "xtalsavik.com".
        /// Throws if url is null.
        /// </summary>
        public static bool IsTalsavik(Uri url)
        {
            var host = url.Host;
            return host == "talsavik.com" || host.EndsWith(".talsavik.com");
        }

        /// <summary>
        /// Splits uri's query into the query args and returns results as a key-value dictionary.
        /// If parsing error occurs a warning is issued and an empty dictionary is returned.
        /// </summary>
        public static Dictionary<string, string> TryParseQueryArgs(Uri uri, bool unescape = true)
        {
            var result = new Dictionary<string, string>();
            var args = uri.Query;

            // Uri.Query is empty when there is no query, which gives an empty dictionary.
            if (!args.StartsWith("?"))
                return result;

            args = args.Substring(1);

            foreach (var arg in args.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Args without '=' or with more than one '=' are logged and skipped. Repeated keys
                // keep the last value.
                var pair = arg.Split('=');
                if (pair.Length == 2)
                {
                    if (unescape)
                    {
                        result[UnescapeUriString(pair[0])] = UnescapeUriString(pair[1]);
                    }
                    else
                    {
                        result[pair[0]] = pair[1];
                    }
                }
                else
                {
                    PSLog.L(CommonLogCategories.Core, true)(PSLog.Format("UriUtils.TryParseQueryArgs: not a key-value pair: " + arg));
                }
            }

            return result;
        }

        /// <summary>
        /// Unescaping happens before splitting on '+', so an encoded "%2B" also turns into a space.
        /// </summary>
        public static string UnescapeUriString(string str)
        {
            // will parse the url and unescape each char, then after that replace '+' with ' ' (space)
            // because otherwise decoder will parse the string and just create '+' chars, but we want spaces
            return string.Join(" ", Uri.UnescapeDataString(str).Split('+'));
        }
    }
}
