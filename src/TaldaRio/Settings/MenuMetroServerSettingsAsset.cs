/*
 * Asset type that packages a MenuMetroServerSettings group through ServerSettingsPackageAsset.
 */
#region namespaces

using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.Assertions;


#endregion


namespace TaldaRio.Settings
{
    public class MenuMetroServerSettingsAsset : ServerSettingsPackageAsset<MenuMetroServerSettingsAsset, MenuMetroServerSettings>
    {
    }

}
