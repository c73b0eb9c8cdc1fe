/*
 * ScrollList variant that loads its element template only when TComponent carries
 * UIWidgetPooledAttribute.
 */
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.UI;
using static TaldaRio.Extensions.ComponentExt;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.UI
{
    public class ScrollListPooled<TData, TComponent> : ScrollList<TData, TComponent>
        where TData : IListDataProvider
        where TComponent : Component, IDataBinding, IListElementView
    {
        public override void InitializeElementTemplate()
        {
            var attr = UIWidgetPooledAttribute.GetAttribute(typeof(TComponent));
            // Without the attribute, no template is loaded, so IsReady stays false and the list
            // never refreshes; only a log message records it.
            if (attr != null)
            {
                base.InitializeElementTemplate();
            }
            else
            {
                PSLog.D(CommonLogCategories.UI, true).Invoke(PSLog.Format("Failed to initialize element template for ScrollListPooled. Pooled list item require an UIWidgetPooledAttribute!"));
            }
        }
    }
}
