/*
 * One row of the menu grid: a serializable array of cell descriptions that starts null and is
 * returned by reference through Elements.
 */
#region namespaces

using System;
using TaldaRio.Extensions;
using UnityEngine;


#endregion


namespace TaldaRio.Settings
{
    [Serializable]
    public class MetroPropertiesRowHash : Hashable
    {
        #region Public Properties
        #region Elements
        [HashableField("elements", null, "Elements")]
        [SerializeField]
        private MetroPropertiesCellHash[] elements;

        public MetroPropertiesCellHash[] Elements
        {
            get { return elements; }
        }
        #endregion
        #endregion
    }
}
