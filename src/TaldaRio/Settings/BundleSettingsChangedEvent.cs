/*
 * Declares two change events, one carrying BundleServerSettings and one carrying BundleGameConfig;
 * each passes its name and value straight to BaseSettingsChangedEvent.
 */
using UnityEngine;

namespace TaldaRio.Settings {
    public class BundleSettingsChangedEvent : BaseSettingsChangedEvent<BundleServerSettings> {
        public BundleSettingsChangedEvent(string name, BundleServerSettings value) : base(name, value) {
        }
    }

    public class BundleGameSettingsChangedEvent : BaseSettingsChangedEvent<BundleGameConfig> {
        public BundleGameSettingsChangedEvent(string name, BundleGameConfig value) : base(name, value) {
        }
    }
}
