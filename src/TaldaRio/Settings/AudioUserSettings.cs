/*
 * Stores music and sound-effect on/off flags in a singleton settings group and exposes them as
 * static properties. Each setter passes the field's resolved name, its storage and the new value
 * to SetProperty.
 */
namespace TaldaRio.Settings {
	using System.Linq.Expressions;

	public class AudioUserSettingsChangedEvent : BaseSettingsChangedEvent<AudioUserSettings> {
		public AudioUserSettingsChangedEvent(string name, AudioUserSettings value) : base(name, value) {
		}
	}
	[Name("audio")]
	[Setting(true)]
	public class AudioUserSettings : SettingsGroup<AudioUserSettings, AudioUserSettingsChangedEvent> {

		[HashableField("music", true, "IsMusicEnabled")]
		bool _isMusicEnabled;

		[HashableField("fx", true, "IsSfxEnabled")]
		bool _isSfxEnabled;

		public static bool IsMusicEnabled {
			// Tests the lowercase instance field, so both flags read as true while no instance
			// exists.
			get { return instance == null || Instance._isMusicEnabled; }
			set {
				Instance.SetProperty(Instance.GetPropertyName<AudioUserSettings, bool>(s => s._isMusicEnabled), ref Instance._isMusicEnabled, value);
			}
		}
		public static bool IsSfxEnabled {
			get { return instance == null || Instance._isSfxEnabled; }
			set {
				Instance.SetProperty(Instance.GetPropertyName<AudioUserSettings, bool>(s => s._isSfxEnabled), ref Instance._isSfxEnabled, value);
			}
		}
	}

}
