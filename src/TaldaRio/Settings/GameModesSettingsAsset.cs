/*
 * Asset type that packages a GameModesSettings group through ServerSettingsPackageAsset.
 */
#region namespaces

using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.Assertions;


#endregion


namespace TaldaRio.Settings
{
    public class GameModesSettingsAsset : ServerSettingsPackageAsset<GameModesSettingsAsset, GameModesSettings>
    {
    }
}
