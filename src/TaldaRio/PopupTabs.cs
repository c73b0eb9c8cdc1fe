using System.Collections.Generic;
using TaldaRio.UI.Behaviours;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Popup whose pages are the screens of the ScrollSnap named "Body"; touching a tab moves to its
    /// screen and OnTabsChanged styles the tabs.
    /// </summary>
    public class PopupTabs : Popup
    {
        [SerializeField]
        protected ScrollSnap Body;

        protected override void OnAwake()
        {
            base.OnAwake();

            if (Body == null)
            {
                Body = GetChildWidget<ScrollSnap>("Body");
            }
            Body.OnTabChanged -= OnTabsChanged;
            Body.OnTabChanged += OnTabsChanged;

            if (Body.Tabs != null)
            {
                for (int i = 0; i < Body.Tabs.Count; i++)
                {
                    int screen = i;
                    Button tabButton = Body.Tabs[i].GetComponent<Button>();
                    if (tabButton != null)
                    {
                        tabButton.OnTouched = _ => Body.MoveTo(screen);
                    }
                }
            }
        }

        protected virtual void OnTabsChanged(GameObject newTab, List<GameObject> tabs)
        {
        }
    }
}
