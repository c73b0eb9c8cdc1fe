/*
 * Declares Firebase log categories, push statistics, an action contract and a feature initialised
 * asynchronously.
 */
using System;

namespace TaldaRio.Plugins.FirebaseIntegration
{
    public enum FirebaseLogCategories
    {
        FirebaseCore,
        FirebaseMessaging
    }

    public enum FirebasePushStat
    {
        PROCESSED,
        IGNORED,
        CTA,
        EXPIRED
    }

    public interface IFirebaseAction
    {
        void Process();

        void Ignore();

        /// <summary>
        /// CanProcess and IsReady are separate queries, which lets a caller tell readiness apart
        /// from eligibility.
        /// </summary>
        bool CanProcess();

        bool IsReady();
    }

    public interface IFirebaseFeature
    {
        /// <summary>
        /// The bool passed to onFinished reports the initialisation outcome.
        /// </summary>
        void initialize(Action<bool> onFinished);
    }
}
