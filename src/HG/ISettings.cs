using System;

namespace HG {
	/// <summary>
	/// Reads string, int and bool values by key with a per-call default, and raises OnValueChanged
	/// with a string.
	/// </summary>
	public interface ISettings {
		
		event Action<string> OnValueChanged;
		
		string Get(string key, string defaultValue = null);
		int GetInt(string key, int defaultValue = 0);
		bool GetBool(string key, bool defaultValue = false);
	}
}
