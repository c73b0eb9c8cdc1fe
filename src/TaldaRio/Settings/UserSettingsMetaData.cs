/*
 * Tracks a save counter, Nounce, that rises by one on each NotifySettingsSaved. IsOlderThen treats
 * this data as older when the other copy's counter is equal or higher, and CopyFrom takes the
 * other copy's counter.
 */
namespace TaldaRio.Settings {

	[Setting(true)]
	public class UserSettingsMetaData : MetaData<UserSettingsMetaData> {

		[HashableField("nounce", 0, "Nounce")]
		int _nounce;
		public int Nounce {
			get { return _nounce; }
			set { _nounce = value; }
		}

		public override void NotifySettingsChanged(ISettingsGroup settings) {

		}

		public override void NotifySettingsSaved() {
			Nounce += 1;
		}

		public override bool IsOlderThen(UserSettingsMetaData other) {
			return other != null && other.Nounce >= Nounce;
		}

		public override void CopyFrom(UserSettingsMetaData other) {
			Nounce = other.Nounce;
		}
	}
}
