/*
 * Persists tutorial progress as two integers, Step and StepInGame, in a singleton settings group
 * exposed through static properties.
 */
namespace TaldaRio.Settings {
	using System.Linq.Expressions;

	public class TutorialUserSettingsChangedEvent : BaseSettingsChangedEvent<TutorialUserSettings> {
		public TutorialUserSettingsChangedEvent(string name, TutorialUserSettings value) : base(name, value) {
		}
	}

	[Name("tutorial")]
	[Setting(true)]
	public class TutorialUserSettings : SettingsGroup<TutorialUserSettings, TutorialUserSettingsChangedEvent> {

		[HashableField("step", -1, "Step")]
		int _step = -1;

		[HashableField("stepInGame", 0, "StepInGame")]
		int _stepInGame = 0;

		public static int Step {
			// While no instance exists, the getters return the field defaults, -1 for Step and 0
			// for StepInGame; the setters use Instance without this check.
			get { return instance != null ? Instance._step : -1; }
			set {
				Instance.SetProperty(Instance.GetPropertyName<TutorialUserSettings, int>(s => s._step), ref Instance._step, value);
			}
		}

		public static int StepInGame {
			get { return instance != null ? Instance._stepInGame : 0; }
			set {
				Instance.SetProperty(Instance.GetPropertyName<TutorialUserSettings, int>(s => s._stepInGame), ref Instance._stepInGame, value);
			}
		}
	}

}
