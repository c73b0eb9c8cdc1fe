/*
 * Loads a server-side settings tree once and answers typed lookups by dotted key. The
 * ServerProperties singleton builds a ServerPropertiesImpl from the project settings when it
 * initializes. That impl fetches the globalProperties endpoint for the game and platform label,
 * stores the returned hashtable in Value, sets Initialized to the outcome, and raises
 * ServerPropertiesDownloadedEvent with the same outcome. Lookups split a key such as
 * "shop.offer.price" into the path shop, offer and the final key price. They walk the nested
 * hashtables along the path and read the final key with a default. A missing path segment throws
 * InvalidKeyException rather than returning the default.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using TaldaRio;
using TaldaRio.Extensions;

using TaldaRio.Events;

namespace TaldaRio.Properties
{
    /// <summary>
    /// Raised once per download attempt, with Success false on either an HTTP error or a parse
    /// error.
    /// </summary>
    public class ServerPropertiesDownloadedEvent : IEvent
    {
        public bool Success { get; protected set; }

        public ServerPropertiesDownloadedEvent(bool success)
        {
            Success = success;
        }
    }

    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(string key) : base($"Key {key} is missing or has an invalid type") { }
    }

    public class ServerProperties :
            SingletonDefault<ServerProperties>,
            IServerProperties
    {
        private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.GlobalProperties;
        ServerPropertiesImpl instance;

        protected override void Initialize()
        {
            base.Initialize();
            instance = new ServerPropertiesImpl(ProjectSettings.GetGameHost(),
                                                ProjectSettings.GetGameName(),
                                                ProjectSettings.GetPlatformLabel(),
                                                GlobalEventManager.Instance.Manager);
            instance.Initialize();
        }

        public T Get<T>(string key, T defaultValue)
        {
            return instance.Get<T>(key, defaultValue);
        }

        /// <summary>
        /// The property name and key are joined with a dot, e.g. GetInt("shop", "max", 3) looks up
        /// path shop and key max. A dot inside either argument adds further path levels.
        /// </summary>
        public static bool GetBool(string propertyName, string key, bool defaultValue)
        {
            return Instance.instance.Get($"{propertyName}.{key}", defaultValue);
        }

        public static int GetInt(string propertyName, string key, int defaultValue)
        {
            return Instance.instance.Get($"{propertyName}.{key}", defaultValue);
        }

        public static float GetFloat(string propertyName, string key, float defaultValue)
        {
            return Instance.instance.Get($"{propertyName}.{key}", defaultValue);
        }

        public static string GetString(string propertyName, string key, string defaultValue)
        {
            return Instance.instance.Get($"{propertyName}.{key}", defaultValue);
        }
    }

    internal class ServerPropertiesImpl : IServerProperties
    {
        private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.GlobalProperties;

        private readonly string host, game, device;
        private readonly IEventManager eventManager;

        public bool Initialized { get; private set; }
        public Hashtable Value { get; protected set; }

        public ServerPropertiesImpl(string host,
                                    string game,
                                    string device,
                                    IEventManager eventManager)
        {
            this.host = host;
            this.game = game;
            this.device = device;

            this.eventManager = eventManager;
            Initialized = false;
        }

        /// <summary>
        /// Replaces the whole tree from a JSON string without changing Initialized or raising the
        /// event.
        /// </summary>
        public void SetValue(string value)
        {
            Value = value.FromJSONString();
        }

        public void Initialize()
        {
            // Initialized becomes false if the download fails. The event is still raised, so
            // listeners must check Success.
            DownloadPropertyList(delegate(bool success)
            {
                Initialized = success;
                PSLog.D(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "Initialization finished"));

                if (eventManager != null)
                {
                    eventManager.TriggerEvent(new ServerPropertiesDownloadedEvent(success));
                }
            });
        }

        private void DownloadPropertyList(SuccessHandler Handler)
        {
            var dataUrl = GetPropertiesUrl();
            PSLog.E(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "url: {0}", dataUrl));
            // Reading the result hash sits inside the try so that a body that cannot be parsed
            // reports failure instead of throwing out of the callback.
            HTTPClient.GetStatic(dataUrl, delegate(HTTPClient.ResponseData data)
            {
                if (data.HasError)
                {
                    PSLog.E(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "HTTP error receiving server properties: {0}", data.Error));
                    Handler(false);
                    return;
                }

                try
                {
                    PSLog.E(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "Received properties: {0}", data.GetResultString()));
                    Value = data.GetResultHash();
                    Handler(true);
                }
                catch (Exception e)
                {
                    PSLog.E(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "Error parsing server properties: {0}", e.Message));
                    Handler(false);
                }
            });
        }

        private string GetPropertiesUrl()
        {
            var baseURL = $"https://{host}/api/globalProperties";
            var extra = new Dictionary<string, System.Object> {
                { "category", "unity" },
                { "subcategory", device },
                { "gameName", game },
            };
            baseURL = baseURL.BuildURL(extra);
            return baseURL;
        }

        /// <summary>
        /// Path lookup can throw InvalidKeyException. Only the final key falls back to
        /// defaultValue.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            var info = ExtractPathAndKey(key);
            var hash = NavigateTo(info.Path);
            return hash.Get(info.Key, defaultValue);
        }

        protected struct PathKey
        {
            public string[] Path;
            public string Key;
        }

        /// <summary>
        /// The last dot-separated part becomes the key and the earlier parts become the path. A key
        /// with no dot gives an empty path, so the lookup reads the top level directly.
        /// </summary>
        protected PathKey ExtractPathAndKey(string key)
        {
            var result = new PathKey();
            var splitted = key.Split(".".ToCharArray());
            result.Key = splitted[splitted.Length - 1];
            result.Path = splitted.SubArray(0, splitted.Length - 1);
            return result;
        }

        /// <summary>
        /// Walks one nested hashtable per path segment and builds the dotted path walked so far for
        /// the error message. Example: if "b" is missing under "a", the exception names "a.b". An
        /// empty path returns Value itself.
        /// </summary>
        protected Hashtable NavigateTo(string[] path)
        {
            var verbose = string.Empty;

            var serverProperties = Value;
            for(var i = 0; i < path.Length; i++)
            {
                var pathToken = path[i];
                if(i == 0)
                    verbose = pathToken;
                else
                    verbose = $"{verbose}.{pathToken}";

                serverProperties = serverProperties.GetHash(pathToken);
                if(serverProperties == null) throw new InvalidKeyException(verbose);
            }
            return serverProperties;
        }
    }
}
