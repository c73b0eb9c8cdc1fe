/*
 * Declares an analytics backend that receives general, UI, special-offer and debug events.
 */
namespace TaldaRio.Analytics
{
    public interface IAnalyticProvider
    {
        /// <summary>
        /// Init returns a provider, which allows a call chain after registration.
        /// </summary>
        IAnalyticProvider Init(TalsavikAnalytics handler);

        void RegisterEvent(AnalyticsEvent analyticsEvent);

        void RegisterUIEvent(UIAnalyticsEvent uiAnalyticsEvent);

        void RegisterSpecialOfferEvent(SpecialOfferEvent specialOfferEvent);

        void RegisterDebugEvent(DebugEvent debugEvent);
    }
}
