/*
 * Keeps an enabled flag for each IntegrationType and stores it in Prefs as a JSON object keyed by
 * enum name. The static constructor first sets every value to enabled and then lays any saved
 * values over that, so integrations missing from the save stay enabled. Each SetEnabled call
 * writes the whole map back out.
 */
using System.Collections;
using System.Collections.Generic;
using XUPorterJSON;
using TaldaRio.Extensions;

namespace TaldaRio {
public static partial class IntegrationSettings {
	private static Dictionary<IntegrationType, bool> integrationSettings;
	
	/// <summary>
	/// Defaults must be seeded before saved settings are parsed, because parsing only overwrites
	/// the keys it finds.
	/// </summary>
	static IntegrationSettings() {
		integrationSettings = new Dictionary<IntegrationType, bool>();
		InitializeToDefaultValue();
		
		var settings = ReadSavedSettings();
		ParseSavedSettings(settings);
	}
	private static void InitializeToDefaultValue() {
		integrationSettings = new Dictionary<IntegrationType, bool>();
		foreach(IntegrationType integration in System.Enum.GetValues(typeof(IntegrationType))) {
			integrationSettings[integration] = true;
		}
	}
	private static Hashtable ReadSavedSettings() {
		// With nothing saved, the value falls back to "{}", which parses to an empty table and
		// leaves every default in place.
		var json = Prefs.Get<string>(AdminIntegrationsMenu.GetPropKey("settings"), "{}");
		return json.FromJSONString();
	}
	private static void ParseSavedSettings(Hashtable settings) {
		if(settings == null) {
			return;
		}
		foreach(IntegrationType integration in System.Enum.GetValues(typeof(IntegrationType))) {
			var name = System.Enum.GetName(typeof(IntegrationType), integration);
			if(settings.ContainsKey(name)) {
				// Convert.ToBoolean accepts stored booleans, "true" or "false" strings in any
				// case, and numbers, where any nonzero value counts as true.
				integrationSettings[integration] = System.Convert.ToBoolean(settings[name]);
			}
		}
	}
	
	/// <summary>
	/// The result is a copy, so changes a caller makes to it do not reach the stored settings or
	/// Prefs.
	/// </summary>
	public static Dictionary<IntegrationType,bool> GetSettings() {
	  // return a copy
	  return new Dictionary<IntegrationType, bool>(integrationSettings);
	}
	
	/// <summary>
	///  Determines if supplied integration is enabled
	/// </summary>
	/// <param name="integration">the integration in question</param>
	/// <returns>true if enabled</returns>
	public static bool IsEnabled(IntegrationType integration) {
		var enabled = true;
		// TryGetValue sets enabled to false on a miss, so the initial true is lost for a missing
		// key. The static constructor seeds every declared enum value, so a miss can only come
		// from a value outside the enum.
		integrationSettings.TryGetValue(integration, out enabled);
		return enabled;
	}
	
	/// <summary>
	///  Sets a specific integration's enabled state
	/// </summary>
	/// <param name="integration">integration to set</param>
	/// <param name="enabled">state to set to</param>
	public static void SetEnabled(IntegrationType integration, bool enabled) {
	  // The in-memory value is updated before saving, so the export that follows includes this
	  // change.
	  integrationSettings[integration] = enabled;
	  SaveSettings();
	}
	
	/// <summary>
	///  Saves settings to Prefs as json string
	/// </summary>
	private static void SaveSettings() {
		var settings = ExportSettings();
		WriteSettings(settings);
	}
	private static Hashtable ExportSettings() {
		var table = new Hashtable();
		foreach(var pair in integrationSettings)
		{
			// Keys use the enum name, which matches the lookup in ParseSavedSettings, so a save
			// followed by a load gives back the same map.
			table.Add(System.Enum.GetName(typeof(IntegrationType), pair.Key), pair.Value);
		}
		return table;
	}
	private static void WriteSettings(Hashtable settings) {
		var json = settings.toJson();
		Prefs.Set<string>(AdminIntegrationsMenu.GetPropKey("settings"), json);
	}
}
}
