/*
 * Fills a friend button from a FriendExtract and switches its background between two colours as it
 * is selected. The offline mask is hidden while the button is selected and restored from the
 * friend's server on unselect.
 */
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

		[SerializeField] tk2dTextMesh labelRealName;
		[SerializeField] tk2dTextMesh labelNickname;
		[SerializeField] tk2dSprite spriteFavourite;
		[SerializeField] tk2dSlicedSprite offlineMask;
		[SerializeField] AvatarRemoteSprite avatar;

		/// <summary>
		/// Set by Init. Unselect reads its Server, so Init has to run before Unselect.
		/// </summary>
		public FriendExtract friendInfo { get; private set; }

		public void Init(FriendExtract friendExtract)
		{
			friendInfo = friendExtract;
			var player = friendInfo.Relationship;

			labelRealName.text = player.GetDisplayName();
			labelNickname.text = player.Friend.Nickname;
			spriteFavourite.SetActive(player.Favourite);
			offlineMask.SetActive(friendInfo.Server == null);
			avatar.SetAvatarSprite(player.Friend.Id, AvatarRemoteSprite.AvatarType.MediumAvatar);
		}

		public void Select()
		{
			// Colours the sliced sprite on this same GameObject, not the offline mask. Select
			// hides the mask whatever the server state.
			GetComponent<tk2dSlicedSprite>().color = SelectedColor;
			offlineMask.SetActive(false);
		}

		public void Unselect()
		{
			GetComponent<tk2dSlicedSprite>().color = UnselectedColor;
			offlineMask.SetActive(friendInfo.Server == null);
		}
	}
}
