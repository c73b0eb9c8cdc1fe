/*
 * Pooled list element whose visibility override only forwards to ScrollListElement, so its
 * behavior stays unchanged.
 */
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.UI;
using static TaldaRio.Extensions.ComponentExt;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.UI
{
    public class ScrollListPooledElement<TData> : ScrollListElement<TData>
        where TData : IDataProvider
    {
        public override void OnVisibilityUpdated(VisibilityRangeType visibility)
        {
            base.OnVisibilityUpdated(visibility);
        }
    }
}
