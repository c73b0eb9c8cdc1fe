/*
 * Base for analytics providers. Create builds a T through its parameterless constructor and runs
 * Init with the handler before returning it. Each Register method does nothing unless T overrides
 * it.
 */
namespace TaldaRio.Analytics {
    public abstract class AnalyticProvider<T> : IAnalyticProvider where T : AnalyticProvider<T> {
        public static T Create(TalsavikAnalytics handler) {
            T instance = (T)System.Activator.CreateInstance(typeof(T));
            instance.Init(handler);
            return instance;
        }

        public abstract IAnalyticProvider Init(TalsavikAnalytics handler);

        public virtual void RegisterEvent(AnalyticsEvent analyticsEvent) {
        }

        public virtual void RegisterUIEvent(UIAnalyticsEvent uiEvent) {
        }

        public virtual void RegisterSpecialOfferEvent(SpecialOfferEvent specialOfferEvent) {
        }

        public virtual void RegisterDebugEvent(DebugEvent debugEvent) {
        }
    }
}
