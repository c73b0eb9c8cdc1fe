/*
 * Defines the local "rooms" settings group, which holds arrays of room and scene definitions and
 * offers static lookups by name. A room definition carries two names, a style, bundle names and
 * flags for enabled and bundle use. A scene definition carries a name, a style and bundle names. A
 * style carries two colors and a font style. RoomSettingsAsset ties the group to its server
 * settings package asset. Each lookup returns null for an invalid name, a missing array or no
 * match.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using UnityEngine;

namespace Bingo.Settings
{
	public class RoomsSettingsChangedEvent
		: BaseSettingsChangedEvent<RoomSettings>
	{
		public RoomsSettingsChangedEvent(string name, RoomSettings value) 
			: base(name, value) {}
	}

	[Serializable]
	[Setting(isRemote:false)]
	[Name("rooms")]
	public class RoomSettings 
		: SettingsGroup<RoomSettings, RoomsSettingsChangedEvent>
	{
		/// <summary>
		/// The static accessors read through Instance, so they reflect the currently loaded group.
		/// </summary>
		public static RoomDefinition[] AvailableRooms => Instance.availableRooms;
		/// <summary>
		/// Matching ignores case. Primary names are checked across all rooms before any secondary
		/// name. Example: room A has name "x" and secondary name "y", and room B has name "y". A
		/// query for "y" returns B, because B's primary name matches first.
		/// </summary>
		public static RoomDefinition GetRoomByName(string name)
		{
			if (!name.IsValid())
			{
				return null;
			}

			if (Instance.availableRooms == null)
			{
				return null;
			}

			foreach (var room in Instance.availableRooms)
			{
				if (room.RoomName.EqualsIgnoreCase(name))
				{
					return room;
				}
			}

			foreach (var room in Instance.availableRooms)
			{
				if (room.SecondaryRoomName.EqualsIgnoreCase(name))
				{
					return room;
				}
			}

			return null;
		}

		public static SceneDefinition[] AvailableScenes => Instance.availableScenes;
		/// <summary>
		/// Matching ignores case and returns the first scene whose name matches.
		/// </summary>
		public static SceneDefinition GetSceneByName(string name)
		{
			if (!name.IsValid())
			{
				return null;
			}

			if (Instance.availableScenes == null)
			{
				return null;
			}

			foreach (var scene in Instance.availableScenes)
			{
				if (scene.SceneName.EqualsIgnoreCase(name))
				{
					return scene;
				}
			}

			return null;
		}
		
		[HashableField("available_rooms", null, "AvailableRooms")]
		[SerializeField]
		RoomDefinition[] availableRooms;
		
		[HashableField("available_scenes", null, "AvailableScenes")]
		[SerializeField]
		SceneDefinition[] availableScenes;
	}

	/// <summary>
	/// Definition of the lobby room for given scene
	/// </summary>
	[Serializable]
	public class RoomDefinition
		: Hashable
	{
		public string RoomName => this.roomName;
		[HashableField("name", null, "Name")]
		[SerializeField]
		string roomName;

		/// <summary>
		/// Full room name
		/// specified if it is different than the normal roomName
		/// </summary>
		public string SecondaryRoomName => this.secondaryRoomName;
		[HashableField("secondary_name", null, "SecondaryName")]
		[SerializeField]
		string secondaryRoomName;

		public RoomStyleDefinition Style => style;
		[HashableField("style", null, "Style")]
		[SerializeField]
		RoomStyleDefinition style;

		public string LoadingBundleName => this.loadingBundleName;
		[HashableField("loading_bundle_name", null, "LoadingBundleName")]
		[SerializeField]
		string loadingBundleName;

		public string[] RoomBundleNames => this.roomBundleNames;
		[HashableField("room_bundle_names", null, "RoomBundleNames")]
		[SerializeField]
		string[] roomBundleNames;

		public bool Enabled => this.enabled;
		/// <summary>
		/// The initializer and the attribute's second argument both give true, so a room counts as
		/// enabled unless the data says otherwise.
		/// </summary>
		[HashableField("enabled", true, "Enabled")]
		[SerializeField]
		bool enabled = true;

		public bool UsesBundles => this.usesBundles;
		/// <summary>
		/// Also true by default in both places.
		/// </summary>
		[HashableField("uses_bundles", true, "UsesBundles")]
		[SerializeField]
		bool usesBundles = true;
	}

	/// <summary>
	/// Definition of a non-room scene for the lobby
	/// </summary>
	[Serializable]
	public class SceneDefinition
		: Hashable
	{
		public string SceneName => this.sceneName;
		/// <summary>
		/// Unlike the room name, the attribute gives an empty string instead of null here.
		/// </summary>
		[HashableField("name", "", "Name")]
		[SerializeField]
		string sceneName;

		public RoomStyleDefinition Style => style;
		[HashableField("style", null, "Style")]
		[SerializeField]
		RoomStyleDefinition style;
		
		public string LoadingBundleName => this.loadingBundleName;
		[HashableField("loading_bundle_name", null, "LoadingBundleName")]
		[SerializeField]
		string loadingBundleName;

		public string[] SceneBundleNames => this.sceneBundleNames;
		[HashableField("scene_bundle_names", null, "SceneBundleNames")]
		[SerializeField]
		string[] sceneBundleNames;

	}

	[Serializable]
	public class RoomStyleDefinition
		: Hashable
	{
		public Color PrimaryColor => this.primaryColor;
		[HashableField("primary_color", "FFFFFFFF", "PrimaryColor")]
		[SerializeField]
		Color primaryColor = Color.white;

		public Color SecondaryColor => this.secondaryColor;
		[HashableField("secondary_color", "FFFFFFFF", "SecondaryColor")]
		[SerializeField]
		Color secondaryColor = Color.white;
		
		public FontStyleConfig FontStyle => fontStyle;
		[HashableField("font_style", null, "FontStyle")]
		[SerializeField]
		FontStyleConfig fontStyle;
	}

	/// <summary>
	/// The body is empty; all behavior comes from the generic base, keyed by this asset type and
	/// RoomSettings.
	/// </summary>
	public class RoomSettingsAsset
		: ServerSettingsPackageAsset<RoomSettingsAsset, RoomSettings>
	{

	}
} // namespace Bingo.Settings
