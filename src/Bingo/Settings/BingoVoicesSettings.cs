/*
 * Defines the local "voices" settings group: voice definitions with a name and a numeric code,
 * plus a default voice code. Lookups scan the array in order.
 */
using System;
using TaldaRio;
using TaldaRio.Settings;
using UnityEngine;

namespace Bingo.Settings
{
	public class VoicesSettingsChangedEvent
		: BaseSettingsChangedEvent<VoicesSettings>
	{
		public VoicesSettingsChangedEvent(string name, VoicesSettings value) 
			: base(name, value) {}
	}

	[Serializable]
	[Setting(isRemote:false)]
	[Name("voices")]
	public class VoicesSettings 
		: SettingsGroup<VoicesSettings, VoicesSettingsChangedEvent>
	{
		public VoiceDefinition[] AvailableVoices => this.availableVoices;
		[HashableField("available_voices", null, "AvailableVoices")]
		[SerializeField]
		VoiceDefinition[] availableVoices;

		public int DefaultVoice => this.defaultVoice;
		[HashableField("default_voice", -1, "DefaultVoice")]
		[SerializeField]
		int defaultVoice = -1;

		/// <summary>
		/// Returns null when the array is missing or no code matches. With duplicate codes, the
		/// first in array order wins.
		/// </summary>
		public VoiceDefinition GetVoiceDefinitionWithCode(int code)
		{
			if (availableVoices != null)
			{
				foreach (var voice in availableVoices)
				{
					if (voice.Code == code)
					{
						return voice;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// The default code is -1, the same as a voice's default code. So with no default_voice
		/// set, this returns the first voice that also lacks a code, or null.
		/// </summary>
		public VoiceDefinition GetDefaultVoice()
		{
			return GetVoiceDefinitionWithCode(this.DefaultVoice);
		}
	}

	[Serializable]
	public class VoiceDefinition
		:Hashable
	{
		public string VoiceName => voiceName;
		[HashableField("name", "", "Name")]
		[SerializeField]
		string voiceName = string.Empty;

		public int Code => this.code;
		[HashableField("code", -1, "Code")]
		[SerializeField]
		int code = -1;
	}

	public class VoicesSettingsAsset
		: ServerSettingsPackageAsset<VoicesSettingsAsset, VoicesSettings>
	{

	}
} // namespace Bingo.Settings
