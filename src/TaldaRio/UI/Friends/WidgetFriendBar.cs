using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
	/// <summary>
	/// One friend of the friends panel as a button: names, avatar and game, with an offline mask
	/// when the friend has no server.
	/// </summary>
	public class WidgetFriendBar : Button
	{
		[Header("WidgetFriendBar: Bar state colors")]
		public Color SelectedColor = new Color32(174, 229, 254, 255);
		public Color UnselectedColor = new Color32(235, 235, 235, 255);

		public FriendExtract friendInfo { get; private set; }

		public void Init(FriendExtract friendExtract)
		{
			friendInfo = friendExtract;
			var player = friendInfo.Relationship;

			GetChildLabel("LabelRealName").text = player.GetDisplayName();
			GetChildLabel("LabelNickname").text = player.Friend.Nickname;
			GetChildSprite("SpriteFavourite").SetActive(player.Favourite);
			GetChildSlicedSprite("OfflineMask").SetActive(friendInfo.Server == null);
			GetChildWidget<AvatarRemoteSprite>("Avatar").SetAvatarSprite(player.Friend.Id, AvatarRemoteSprite.AvatarType.MediumAvatar);
		}

		public void Select()
		{
			GetComponent<tk2dSlicedSprite>().color = SelectedColor;
			GetChildSlicedSprite("OfflineMask").SetActive(false);
		}

		public void Unselect()
		{
			GetComponent<tk2dSlicedSprite>().color = UnselectedColor;
			GetChildSlicedSprite("OfflineMask").SetActive(friendInfo.Server == null);
		}
	}
}
