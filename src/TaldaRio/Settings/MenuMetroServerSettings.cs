/*
 * Settings group named menu_metro that describes a menu grid as rows of cells, with a version
 * number, along with its changed event. The static Version and Rows read through the shared
 * Instance. The per-cell visibility checks live in MetroPropertiesCellHash.
 */
#region namespaces

using System;
using System.Linq.Expressions;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.Assertions;


#endregion


namespace TaldaRio.Settings
{
    [Serializable]
    [Name("menu_metro")]
    [Setting(false)]
    public class MenuMetroServerSettings : SettingsGroup<MenuMetroServerSettings, MenuMetroSettingsChangedEvent>
    {
        #region Public Properties
        #region Version
        [HashableField("version", 1, "Version")]
        [SerializeField]
        private int version;

        public static int Version
        {
            get { return Instance.version; }
        }
        #endregion
        #region Rows
        [HashableField("rows", null, "Rows")]
        [SerializeField]
        private MetroPropertiesRowHash[] rows;

        public static MetroPropertiesRowHash[] Rows
        {
            get { return Instance.rows; }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Event that carries the changed MenuMetroServerSettings group.
    /// </summary>
    public class MenuMetroSettingsChangedEvent : BaseSettingsChangedEvent<MenuMetroServerSettings>
    {
        public MenuMetroSettingsChangedEvent(string name, MenuMetroServerSettings value) : base(name, value) { }
    }
}
