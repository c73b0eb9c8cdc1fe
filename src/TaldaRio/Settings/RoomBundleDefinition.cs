/*
 * Serializable description of one room: its primary name, alternate names, loading bundle and room
 * bundles, plus two flags. The secondary names act as aliases when rooms are looked up by name.
 */
using System;
using UnityEngine;

namespace TaldaRio.Settings
{
	[Serializable]
	public class RoomBundleDefinition : Hashable
	{
		[HashableField("name", null, "Name")]
		[SerializeField]
		private string roomName;
		[HashableField("secondary_name", null, "SecondaryNames")]
		[SerializeField]
		private string[] secondaryRoomNames;		
		[HashableField("loading_bundle_name", null, "LoadingBundleName")]
		[SerializeField]
		private string loadingBundleName;		
		[HashableField("room_bundle_names", null, "RoomBundleNames")]
		[SerializeField]
		private string[] roomBundleNames;
		/// <summary>
		/// Enabled and UsesBundles default to true both in the field initializer and in the
		/// attribute.
		/// </summary>
		[HashableField("enabled", true, "Enabled")]
		[SerializeField]
		private bool enabled = true;
		[HashableField("uses_bundles", true, "UsesBundles")]
		[SerializeField]
		private bool usesBundles = true;

		public string RoomName => this.roomName;
		public string[] SecondaryRoomNames => this.secondaryRoomNames;
		public string LoadingBundleName => this.loadingBundleName;
		public string[] RoomBundleNames => this.roomBundleNames;
		public bool Enabled => this.enabled;
		public bool UsesBundles => this.usesBundles;
	}
}
