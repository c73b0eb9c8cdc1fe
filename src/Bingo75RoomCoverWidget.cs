/*
 * Shows a room's cover image, user-count icon and player count, and requests the remote cover and
 * icon sprites again only when the shown room changes. A server setting read on each update
 * decides whether the player-count background is visible.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Settings;

public class Bingo75RoomCoverWidget : Node
{
	private const string REMOTE_URL_COVER = "graphicsResources/mobile/{0}/rooms/{1}/cover";
	private const string REMOTE_URL_ICON = "graphicsResources/mobile/{0}/rooms/{1}/icon-users";
	
	public tk2dTextMesh LabelNumPlayers;
	public RemoteSprite CoverRemoteSprite;
	public RemoteSprite IconNumPlayers;

	public BingoRoom Room { get; private set; }

	public bool HasCover { get; private set; }

	private bool showUsers = true;

	protected override void OnAwake ()
	{
		base.OnAwake ();

		LabelNumPlayers = GetChildLabel ("LabelNumPlayers");
		CoverRemoteSprite = GetChildWidget<RemoteSprite> ("CoverRemoteSprite");
		IconNumPlayers = GetChildWidget<RemoteSprite> ("IconNumPlayers");
		
	}

	public void UpdateCoverWidget(BingoRoom room, string bestRoom)
	{
		// A cover is kept only while the room name stays the same. The && short-circuits, so Room
		// is not read while HasCover is false, as on the first call when Room is still null.
		HasCover = HasCover && room.RoomName == Room.RoomName;

		Room = room;

		LabelNumPlayers.text = room.GetNumUsers().ToString();

		if(!HasCover)
		{	
			string coverUrlString = string.Format(REMOTE_URL_COVER, ProjectSettings.GetParentName(), room.RoomName);
			CoverRemoteSprite.SetSpriteLocale(coverUrlString, Locales.Instance.LocaleCode);
			
			string iconUrlString = string.Format(REMOTE_URL_ICON, ProjectSettings.GetParentName(), room.RoomName);
			IconNumPlayers.SetSprite(iconUrlString);
		}

		// Read again on every call, so a changed server setting takes effect at the next update.
		showUsers = SettingsGroup<Bingo.Settings.BingoGameServerSettings, Bingo.Settings.BingoGameServerSettingsChangedEvent>.Instance.ShowUsersInCovers;
		GetChildGameObject("BgNumPlayers").Map(o => o.SetActive(showUsers));
	}
}
