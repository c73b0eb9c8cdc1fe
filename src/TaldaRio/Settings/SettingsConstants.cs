/*
 * Shared settings constants and a loader for a settings group's bundled JSON resource.
 */
#region namespaces

using System.Collections;
using TaldaRio.Extensions;
using UnityEngine;


#endregion


namespace TaldaRio.Settings
{
    public static class SettingsConstants
    {
        public const string RESOURCE_FOLDER = "Settings";

        /// <summary>
        /// Combines the Settings folder with the type's short name, so GameModesSettings maps to
        /// Settings plus GameModesSettings. Returns null when the resource is absent, fails to load
        /// or has invalid text; otherwise returns the parsed JSON.
        /// </summary>
        public static Hashtable LoadHashFromResources<T>() where T : ISettingsGroup
        {
            var path = Utils.CombinePaths(RESOURCE_FOLDER, typeof(T).Name);
            if (Redirector.Exists(path))
            {
                var jsonFile = Redirector.LoadResource<TextAsset>(path);
                return jsonFile != null && StringUtils.IsValid(jsonFile.text) ? jsonFile.text.FromJSONString() : null;
            }
            return null;
        }
    }
}
