/*
 * Holds the analytics settings read from a hashtable: a master enabled flag, per-provider settings
 * for DeltaDNA and AppsFlyer, and a list of path hooks that decide which UI paths are tracked.
 * Each Deserailize copies the hooks into a working list and empties both lookup caches. FindHooks,
 * FindPriorityHook and IsPathEnabled then fill those caches lazily, one entry per queried path.
 * Each hook builds a case-insensitive Wildcard matcher from its path when it is read, and the last
 * matching hook in list order decides whether a path is active.
 */
namespace TaldaRio.Analytics.Settings
{
    using TaldaRio.Settings;
    using System.Text.RegularExpressions;
    using UnityEngine;
    using TaldaRio.Extensions;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Change event bound to AnalyticsServerSettings through the SettingsGroup type argument; it
    /// only forwards name and value to its base.
    /// </summary>
    public class AnalyticsSettingsChangedEvent : BaseSettingsChangedEvent<AnalyticsServerSettings>
    {
        public AnalyticsSettingsChangedEvent(string name, AnalyticsServerSettings value)
            : base(name, value)
        { }
    }

    [System.Serializable]
    [Setting(isRemote: false)]
    [Name(name: "analytics")]
    public class AnalyticsServerSettings : SettingsGroup<AnalyticsServerSettings, AnalyticsSettingsChangedEvent>
    {
        [HashableField("enabled", false, "Enabled")]
        [SerializeField]
        private HashableFieldBool enabled;

        [HashableField("providers", null, "Providers")]
        [SerializeField]
        private AnalyticsProviders providers;

        [HashableField("hooks", null, "Hooks")]
        [SerializeField]
        private AnalyticHook[] hooks;

        /// <summary>
        /// Filled from the serialized array on each Deserailize; matching walks this list, so its
        /// order decides which hook FindPriorityHook returns.
        /// </summary>
        private List<AnalyticHook> cachedHooks = new List<AnalyticHook>();
        /// <summary>
        /// Maps a queried path to all hooks matching it; filled by FindHooks and emptied on
        /// Deserailize.
        /// </summary>
        private Dictionary<string, List<AnalyticHook>> hooksLUT = new Dictionary<string, List<AnalyticHook>>();
        /// <summary>
        /// Maps a queried path to its enabled result; filled by IsPathEnabled. It is keyed by path
        /// alone, so the UIType check runs before it is read.
        /// </summary>
        private Dictionary<string, bool> hookLUT = new Dictionary<string, bool>();

        public static bool Enabled { get { return Instance.enabled.Field; } }
        public static AnalyticsProviders Providers { get { return Instance.providers; } }
        public static AnalyticHook[] Hooks { get { return Instance.hooks; } }

        public override void Deserailize(Hashtable hash)
        {
            base.Deserailize(hash);

            // The caches hold results computed from the previous hook set, so without clearing
            // here lookups would keep answering for the old hooks.
            cachedHooks.Clear();
            hooksLUT.Clear();
            hookLUT.Clear();

            foreach (AnalyticHook hook in hooks)
            {
                // AnalyticHook.Equals compares Path only, so two hooks with the same path count as
                // equal here.
                cachedHooks.AddUnique(hook);
            }
        }

        /// <summary>
        /// Returns the hooks whose pattern matches Path, in list order. Returns null when there is
        /// no instance or Path fails StringUtils.IsValid. The list returned is the cached one, so
        /// callers must not change it.
        /// </summary>
        public static List<AnalyticHook> FindHooks(string Path)
        {
            AnalyticsServerSettings settings = Instance;
            if (settings != null && StringUtils.IsValid(Path))
            {
                if (settings.hooksLUT.ContainsKey(Path))
                    return settings.hooksLUT[Path];
                else
                {
                    List<AnalyticHook> results = new List<AnalyticHook>();
                    foreach (AnalyticHook hook in settings.cachedHooks)
                    {
                        if (hook.IsMatch(Path))
                            results.Add(hook);
                    }
                    // Empty results are cached too, so a path with no match is not scanned again
                    // until the next Deserailize.
                    settings.hooksLUT[Path] = results;
                    return results;
                }
            }
            return null;
        }

        /// <summary>
        /// Later hooks override earlier ones: with hooks [A, B] both matching, B is returned. Null
        /// when nothing matches or FindHooks gave null.
        /// </summary>
        public static AnalyticHook FindPriorityHook(string Path)
        {
            List<AnalyticHook> Hooks = FindHooks(Path);
            if (Hooks != null && Hooks.Count > 0)
                return Hooks.Last();
            return null;
        }

        /// <summary>
        /// Returns true when there is no instance, the type is in UIType.AvoidPathBlock, or the
        /// path is invalid. Otherwise the path is enabled only if its priority hook exists and is
        /// active, so a path that no hook matches gives false.
        /// </summary>
        public static bool IsPathEnabled(string Path, UIType type)
        {
            AnalyticsServerSettings settings = Instance;
            if (settings != null && System.Array.IndexOf(UIType.AvoidPathBlock, type) < 0 && StringUtils.IsValid(Path))
            {
                if (settings.hookLUT.ContainsKey(Path))
                    return settings.hookLUT[Path];
                else
                {
                    AnalyticHook hook = FindPriorityHook(Path);
                    bool isActive = hook != null && hook.Active;
                    settings.hookLUT[Path] = isActive;
                    return isActive;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Per-provider settings, read from the keys "deltadna" and "appsflyer".
    /// </summary>
    [System.Serializable]
    public class AnalyticsProviders : Hashable
    {
        [HashableField("deltadna", null, "DeltaDNA")]
        [SerializeField]
        private DeltaDNAProviderSettings deltaDNA;

        [HashableField("appsflyer", null, "Appsflyer")]
        [SerializeField]
        private AppsflyerProviderSettings appsflyer;

        public DeltaDNAProviderSettings DeltaDNA
        {
            get { return deltaDNA; }
        }

        public AppsflyerProviderSettings Appsflyer
        {
            get { return appsflyer; }
        }

    }

    /// <summary>
    /// Base for provider settings; Enabled reads the "enabled" entry.
    /// </summary>
    [System.Serializable]
    public class AnalyticsProviderSettings : Hashable
    {
        [HashableField("enabled", false, "Enabled")]
        [SerializeField]
        private HashableFieldBool enabled;
        
        public bool Enabled
        {
            get { return enabled.Field; }
        }
    }

    [System.Serializable]
    public class DeltaDNAProviderSettings : AnalyticsProviderSettings
    {
        [HashableField("collect_url", "", "CollectUrl")]
        [SerializeField]
        private string collectUrl;

        [HashableField("engage_url", "", "EngageUrl")]
        [SerializeField]
        private string engageUrl;

        [HashableField("keys", "", "Keys")]
        [SerializeField]
        private DeltaDNAKeysHash keys;

        public string CollectUrl
        {
            get { return collectUrl; }
        }

        public string EngageUrl
        {
            get { return engageUrl; }
        }

        public DeltaDNAKeysHash Keys
        {
            get { return keys; }
        }
    }

    [System.Serializable]
    public class DeltaDNAKeysHash : Hashable
    {
        [HashableField("prod", "", "Production")]
        [SerializeField]
        private string prod;

        [HashableField("dev", "", "Development")]
        [SerializeField]
        private string dev;

        public string Production
        {
            get { return prod; }
        }

        public string Development
        {
            get { return dev; }
        }
    }

    [System.Serializable]
    public class AppsflyerProviderSettings : AnalyticsProviderSettings
    {
        [HashableField("app_id", "", "AppId")]
        [SerializeField]
        private string appId;

        public string AppId
        {
            get { return appId; }
        }
    }

    [System.Serializable]
    public class AnalyticHook : Hashable
    {
        #region Fields
        [HashableField("path", null, "Path")]
        [SerializeField]
        private string path;
        /// <summary>
        /// Built from path in FromHash; it is null before that, so IsMatch can only be used after
        /// FromHash has run.
        /// </summary>
        private Regex matcher;

        /// <summary>
        /// Starts as true when the field is created.
        /// </summary>
        [HashableField("active", true, "Active")]
        [SerializeField]
        private bool active = true;
        #endregion

        #region Properties
        public string Path { get { return path; } }
        public bool Active { get { return active; } }
        #endregion

        public bool IsMatch(string input)
        {
            return matcher.IsMatch(input);
        }

        public override void FromHash(Hashtable hash, bool dataOnly = false)
        {
            base.FromHash(hash, dataOnly);
            // Runs after base.FromHash so that path already holds the new value; matching ignores
            // case.
            matcher = new Wildcard(path, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Non-hook objects become null through the as cast and compare unequal.
        /// </summary>
        public override bool Equals(object other)
        {
            return other != null && Equals(other as AnalyticHook);
        }

        public bool Equals(AnalyticHook other)
        {
            return other != null && other.Path == Path;
        }

        /// <summary>
        /// Uses Path alone, in line with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Path.GetHashCode();
        }
    }

    /// <summary>
    /// Binds the settings type to its asset package type; it adds no members.
    /// </summary>
    public class AnalyticsServerSettingsAsset : ServerSettingsPackageAsset<AnalyticsServerSettingsAsset, AnalyticsServerSettings>
    {

    }
}
