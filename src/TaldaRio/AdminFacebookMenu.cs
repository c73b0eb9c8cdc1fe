/*
 * Provides a manual test bench for three Facebook SDK calls: link sharing, feed posting and app
 * requests. OnOpen wires each send button to a method that reads that group's input fields and
 * passes their text to the SDK. It also wires each reset button to a method that empties the same
 * group's fields. The groups share no state beyond their own inputs.
 */
using System;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace TaldaRio {
	public class AdminFacebookMenu : AdminMenuCategory<AdminFacebookMenu>
	{
		public const string MENU_TITLE = "Facebook tester";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminFacebookMenu";

		[Header("~ ShareLink refs")]
		public InputField shareTitleInput;
		public InputField shareBodyInput;
		public InputField shareImageInput;
		public InputField shareLinkInput;
		public UnityEngine.UI.Button shareButton;
		public UnityEngine.UI.Button shareResetButton;

		[Header("~ FeedShare refs")]
		public InputField feedToIdInput;
		public InputField feedLinkInput;
		public InputField feedLinkNameInput;
		public InputField feedLinkCaptionInput;
		public InputField feedLinkDescInput;
		public InputField feedImageInput;
		public InputField feedMediaSrcInput;
		public UnityEngine.UI.Button feedButton;
		public UnityEngine.UI.Button feedResetButton;

		[Header("~ AppInvite refs")]
		public InputField inviteImageInput;
		public UnityEngine.UI.Button inviteButton;
		public UnityEngine.UI.Button inviteResetButton;

		public static AdminMenu.Category CreateCategory()
		{
			var category = new AdminMenu.Category();
			category.AdminOnly = false;
			category.Title = MENU_TITLE;
			category.PrefabResource = MENU_PREFAB;
			return category;
		}

		/// <summary>
		/// Listeners are added here rather than in Awake; AdminMenu instantiates a fresh tab each
		/// time one is opened and calls OnOpen on it once.
		/// </summary>
		public override void OnOpen()
		{
			base.OnOpen();

			shareButton.onClick.AddListener(FBShare);
			feedButton.onClick.AddListener(FBFeed);
			inviteButton.onClick.AddListener(FBInvite);

			shareResetButton.onClick.AddListener(ClearShareFields);
			feedResetButton.onClick.AddListener(ClearFeedFields);
			inviteResetButton.onClick.AddListener(ClearAppInviteFields);
		}

		private void FBShare()
		{
			// The link and image fields are turned into Uri objects first. An empty or relative
			// address makes the Uri constructor throw, and the share is never sent.
			FB.ShareLink(new Uri(shareLinkInput.text), shareTitleInput.text, shareBodyInput.text, new Uri(shareImageInput.text));
		}

		private void FBFeed()
		{
			// Arguments go in this order: recipient id, link, name, caption, description, image,
			// media source. As in FBShare, the link and image fields must hold absolute addresses
			// or the Uri constructor throws.
			FB.FeedShare(feedToIdInput.text, 
				new Uri(feedLinkInput.text), 
				feedLinkNameInput.text, 
				feedLinkCaptionInput.text, 
				feedLinkDescInput.text, 
				new Uri(feedImageInput.text),
				feedMediaSrcInput.text
			);
		}

		private void FBInvite()
		{
			// This one field's text is the only argument passed to the request call.
			FB.AppRequest(inviteImageInput.text);
		}

		private void ClearShareFields()
		{
			shareTitleInput.text = string.Empty;
			shareBodyInput.text = string.Empty;
			shareImageInput.text = string.Empty;
			shareLinkInput.text = string.Empty;
		}

		private void ClearFeedFields()
		{
			feedToIdInput.text = string.Empty;
			feedLinkInput.text = string.Empty;
			feedLinkNameInput.text = string.Empty;
			feedLinkCaptionInput.text = string.Empty;
			feedLinkDescInput.text = string.Empty;
			feedImageInput.text = string.Empty;
			feedMediaSrcInput.text = string.Empty;
		}
		private void ClearAppInviteFields()
		{
			inviteImageInput.text = string.Empty;
		 }
	}
}
