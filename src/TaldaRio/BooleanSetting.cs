/*
 * A three-state setting: FALSE is 0, TRUE is 1, and UNSET is 2.
 */
namespace TaldaRio {
	public enum BooleanSetting {
		FALSE = 0,
		TRUE,
		UNSET
	}
}
