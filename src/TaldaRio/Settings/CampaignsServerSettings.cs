/*
 * Holds campaign options in a settings group named campaigns, reached statically through Options,
 * which reads Instance. CampaignOptions carries the seconds between campaigns, a V2 switch with
 * its URL, and a V2 test flag, all as read-only properties.
 */
using System;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Settings
{
	[System.Serializable]
	[Name("campaigns")]
	[Setting(false)]
	public class CampaignsServerSettings : SettingsGroup<CampaignsServerSettings, CampaignsSettingsChangedEvent>
	{
		[HashableField("options", null, "Options")]
		private CampaignOptions options;

		public CampaignsServerSettings()
		{
		}

		public static CampaignOptions Options
		{
			// Returns the nested object itself, which is null on a fresh object because the field
			// has no initializer.
			get { return Instance.options; }
		}
	}

	/// <summary>
	/// None of these fields has an initializer, so a fresh object holds 0, false, null and false,
	/// even though the attributes list true, a relative URL and true for three of them.
	/// </summary>
	[System.Serializable]
	public class CampaignOptions : Hashable
	{
		[HashableField("seconds_between_campaigns", 0, "SecondsBetweenCampaigns")]
        private float secondsBetweenCampaigns;

		[HashableField("use_v2", true, "UseV2")]
		private bool useV2;

		[HashableField("v2_url", "html5/campaigns/mobile.html", "V2Url")]
		private string v2Url;

		[HashableField("test_ab_v2", true, "TestAbV2")]
		private bool testAbV2;

		public CampaignOptions()
		{
		}

		public float SecondsBetweenCampaigns
		{
			get { return secondsBetweenCampaigns; }
		}

		public bool UseV2
		{
			get { return useV2; }
		}

		public string V2Url
		{
			get { return v2Url; }
		}

		public bool TestAbV2
		{
			get { return testAbV2; }
		}
	}

	public class CampaignsSettingsChangedEvent : BaseSettingsChangedEvent<CampaignsServerSettings>
	{
		public CampaignsSettingsChangedEvent(string name, CampaignsServerSettings value)
			: base(name, value)
		{
		}
	}
}
