/*
 * Settings group holding the initial bundle name and arrays of room and scene definitions. Its
 * static, case-insensitive lookups read the shared Instance, and an invalid name or a missing
 * array gives null.
 */
using System;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Settings
{
	[Serializable]
	[Name("room_bundles")]
	[Setting(false)]
	public class RoomBundleSettings : SettingsGroup<RoomBundleSettings, RoomBundleSettingsChangedEvent>
	{
		[HashableField("initial_bundle_name", null, "InitialBundleName")]
		[SerializeField]
		private string initialBundleName;
		
		public static string InitialBundleName => Instance.initialBundleName;
		
		[HashableField("available_rooms", null, "AvailableRooms")]
		[SerializeField]
		private RoomBundleDefinition[] availableRooms;
	
		public static RoomBundleDefinition[] AvailableRooms => Instance.availableRooms;
		
		/// <summary>
		/// Uses two passes: all primary names first, then the secondary names, so a primary match
		/// anywhere beats an alias on an earlier room. For example, if room A lists the alias lobby
		/// and a later room B is named Lobby, GetRoomByName("LOBBY") returns B.
		/// </summary>
		public static RoomBundleDefinition GetRoomByName(string name)
		{
			if (!name.IsValid()) { return null; }
			
			if (Instance.availableRooms == null) { return null; }

			foreach(RoomBundleDefinition roomDefinition in Instance.availableRooms)
			{
				if (roomDefinition.RoomName.EqualsIgnoreCase(name)) { return roomDefinition; }
			}

			foreach(RoomBundleDefinition roomDefinition in Instance.availableRooms)
			{
				// Rooms without aliases are skipped.
				if (roomDefinition.SecondaryRoomNames == null) { continue; }

				foreach(var roomName in roomDefinition.SecondaryRoomNames)
				{
					if (roomName.EqualsIgnoreCase(name)) { return roomDefinition; }
				}				
			}
			
			return null;
		}

		
		[HashableField("available_scenes", null,"AvailableScenes")]
		[SerializeField]
		private SceneBundleDefinition[] availableScenes;
		
		public static SceneBundleDefinition[] AvailableScenes => Instance.availableScenes;
		
		/// <summary>
		/// Only primary scene names are compared, since scenes have no aliases.
		/// </summary>
		public static SceneBundleDefinition GetSceneByName(string name)
		{
			if (!name.IsValid()) { return null; }
			
			if (Instance.availableScenes == null) { return null; }

			foreach(SceneBundleDefinition sceneBundleDefinition in Instance.availableScenes)
			{
				if (sceneBundleDefinition.SceneName.EqualsIgnoreCase(name)) { return sceneBundleDefinition; }
			}
			
			return null;
		}
	}
}
