/*
 * Shared helpers for authentication requests: a logger that masks secret values, and a set of
 * client descriptors appended to URLs, form posts and server login parameters. Dict is rebuilt on
 * every read from project settings, the locale and, when a connection exists, the current deep
 * link. Each read therefore reflects the values at that moment, and callers may modify the
 * returned dictionary without affecting anyone else.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Connection;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public static class BaseAuthentication
    {
        /// <summary>
        /// The argument array is built inside a Func, so the AuthSecret check runs only when that
        /// Func is invoked. The secret appears only while that category is enabled; otherwise the
        /// text &lt;hidden&gt; stands in its place.
        /// </summary>
        public static void LogSecret(System.Enum logCat, String str, Object toAppend) {
            PSLog.L(logCat, true).Invoke(PSLog.Format(logCat, "{0}, secret:{1}", new Func<Object[]>(() =>
                new Object[] { str, PSLog.IsEnabled(CommonLogCategories.AuthSecret) ? toAppend : "<hidden>" })));
        }
        
        public static class ExtraParams {
            /// <summary>
            /// Both checks guard the deep-link read in Dict, which can run before a game controller
            /// or connection exists.
            /// </summary>
            private static Boolean HasConnection() {
                return GameController.Instance != null && GameController.Instance.Connection != null;
            }
            
            public static String Device {
                get {
                    return ProjectSettings.GetPlatformLabel();
                }
            }
            
            /// <summary>
            /// Returns the same platform label as Device.
            /// </summary>
            public static String Environment {
                get {
                    return ProjectSettings.GetPlatformLabel();
                }
            }
            
            public static String GameName {
                get {
                    return ProjectSettings.GetGameName();
                }
            }
            
            public static String GameVersion {
                get {
                    return ProjectSettings.GetGameVersion().ToString();
                }
            }
            
            public static String Locale {
                get {
                    return Locales.Instance.LocaleCultureCode;
                }
            }
            
            /// <summary>
            /// The five base keys are always set. The brand and psAffiliate keys are added only
            /// when a deep link exists and the matching value is non-null.
            /// </summary>
            public static Dictionary<String, Object> Dict {
                get {
                    var result = new Dictionary<String, Object> {
                        { "device", Device },
                        { "environment", Environment },
                        { "gameName", GameName },
                        { "gameVersion", GameVersion },
                        { "locale", Locale }
                    };

                    if (HasConnection()) {
						DeepLink deepLink = GameController.Instance.Connection.CurrentDeepLink;

						if (deepLink != null) {
							if (deepLink.Brand != null) result["brand"] = deepLink.Brand;
							if (deepLink.Affiliate != null) result["psAffiliate"] = deepLink.Affiliate;
                        }
                    }

					return result;
            	}
            }
            
            public static Sfs2X.Entities.Data.ISFSObject ServerLoginParams { get; set; }
            
            public static String AddToUrl(String url) {
                var result = url.BuildURL(Dict);
                return result;
            }
            
            /// <summary>
            /// Copies the input and then writes every Dict entry over the copy, so Dict wins on
            /// shared keys and the input dictionary is left untouched. Values are cast with as, so
            /// a non-string value would be stored as null.
            /// </summary>
            public static Dictionary<String, Object> AddToFormData(Dictionary<String, Object> formData) {
                var result = new Dictionary<String, Object>(formData);

                foreach(var pair in Dict) {
                    result[pair.Key] = pair.Value as String;
                }

                return result;
            }
            
            /// <summary>
            /// Copies every key from ServerLoginParams into parameters; while ServerLoginParams is
            /// unset, parameters is left unchanged.
            /// </summary>
            public static void AddServerParams(Sfs2X.Entities.Data.SFSObject parameters) {
				if (ServerLoginParams == null) { return; }

				foreach( string key in ServerLoginParams.GetKeys() ) {
					parameters.Put( key, ServerLoginParams.GetData( key ) );
                }
            }
        }
    }
}
