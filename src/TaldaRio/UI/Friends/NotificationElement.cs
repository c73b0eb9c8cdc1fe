/*
 * UI widget that casts its data provider to TData whenever the provider changes and exposes it as
 * Data.
 */
using TaldaRio.UI.Events;
using static TaldaRio.UI.UITypes;
using UnityEngine;


namespace TaldaRio.UI.Friends
{
    public class NotificationElement<TData> : UIWidget where TData : IDataProvider
    {
        protected override void UpdateProvider(IDataProvider provider)
        {
            base.UpdateProvider(provider);
            Data = (TData)Provider;
        }

        public TData Data { get; private set; }
    }
}
