/*
 * Creates the list of debug log profiles that a provider offers.
 */
using System.Collections.Generic;

namespace TaldaRio {
	public interface ILogProfileProvider {
		List<TaldaRio.Settings.DebugUserSettings.LogProfile> CreateProfiles();
	}
}
