/*
 * On Awake, and whenever UpdateSortingLayers is called, passes LayerName to
 * SetSortingLayerRecursively and then OrderIncrememnet to IncSortingOrderRecursively on this
 * GameObject, layer before order.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class SortingLayer : MonoBehaviour
    {
        public int OrderIncrememnet = 0;
        public string LayerName     = "UI";
        #region Main
        void Awake()
        {
            UpdateSortingLayers();
        }
        public void UpdateSortingLayers()
        {
            this.gameObject.SetSortingLayerRecursively(LayerName);
            this.gameObject.IncSortingOrderRecursively(OrderIncrememnet);
        }
        #endregion
    }
}
