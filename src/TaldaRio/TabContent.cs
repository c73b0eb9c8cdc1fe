/*
 * Content panel of a tab that forwards completed tab switches to OnTabChanged.
 */
namespace TaldaRio {
	using System;

    public class TabContent : Node {
		
		public Action<bool> OnTabChanged;

		public virtual void OnTabChangedCompleted(bool active)
		{
			if (OnTabChanged != null)
			{
				OnTabChanged(active);
			}
		}
	}
}
