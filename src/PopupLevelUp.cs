/*
 * Fills the level-up popup with the new level, friends one level below and one level above, and
 * the rewards gained. OnAwake wires the close and accept buttons to Close and the share button to
 * a feed post, caches sprites and scene objects by name, and hides every optional part. InitPopup,
 * which relies on those cached references, reads the level "l" and the reward array "ben" from the
 * server object. It then turns on only the parts that apply.
 */
using System;
using System.Collections.Generic;

using TaldaRio;

using Sfs2X.Entities.Data;

using UnityEngine;

public class PopupLevelUp : Popup
{
	private tk2dSprite coinsSprite;
	private tk2dSprite creditsSprite;
	private tk2dSprite itemSprite;

	private Avatar avatarBefore;
	private Avatar avatarAfter;

	private tk2dTextMesh friendBeforeText;
	private tk2dTextMesh friendAfterText;

	private GameObject friendBeforeObj;
	private GameObject friendAfterObj;

	private GameObject levelBeforeObj;
	private GameObject levelAfterObj;

	protected override void OnAwake ()
	{
		base.OnAwake();
		
		Button btnClose = GetChildButton("ButtonClose");
		
		// The close button is optional, but the accept and share buttons are used without a null
		// check.
		if (btnClose)
		{
			btnClose.OnTouched += (Button) => {
				Close();
			};
		}		
		
		Button btnAccept = GetChildButton("ButtonAccept");
		
		btnAccept.OnTouched += (Button) => {
			Close();
		};

		Button btnShare = GetChildButton("ButtonShare");
		
		btnShare.OnTouched += (Button) => {

			string gameName = Locales.Instance.Get ("game.presentationName");
			
			// The localized title receives the game name twice as format arguments.
			string shareTitle       = Locales.Instance.Get ("PopupLevelUp.ShareTitle", gameName, gameName);
			string shareDescription = Locales.Instance.Get ("PopupLevelUp.ShareDescription");
			
			TaldaRio.FacebookSDK.FacebookController.PostFeed(shareTitle, shareDescription, null);
		};

		coinsSprite   = GetChildSprite ("SpriteRewardCoins");
		coinsSprite.gameObject.SetActive (false);
		
		creditsSprite = GetChildSprite ("SpriteRewardCredits");
		creditsSprite.gameObject.SetActive (false);
		
		itemSprite    = GetChildSprite ("SpriteRewardItemBg");
		itemSprite.gameObject.SetActive (false);

		// GameObject.Find searches the whole scene by name, not only this popup, and returns only
		// active objects, so these lookups run before the objects are hidden below.
		friendBeforeObj	= GameObject.Find("SpriteUserBefore");
		friendAfterObj	= GameObject.Find("SpriteUserAfter");

		levelBeforeObj	= GameObject.Find("SpriteLevelBefore");
		levelAfterObj   = GameObject.Find("SpriteLevelAfter");


		avatarBefore	= friendBeforeObj.GetComponent<Avatar>();
		avatarAfter		= friendAfterObj.GetComponent<Avatar>();

		friendBeforeText= GameObject.Find("LabelUserBeforeNick").GetComponent<tk2dTextMesh>();
		friendAfterText = GameObject.Find("LabelUserAfterNick").GetComponent<tk2dTextMesh>();


		friendBeforeObj.SetActive(false);
		friendAfterObj.SetActive (false);

		levelBeforeObj.SetActive (false);
		levelAfterObj.SetActive (false);

	}

	public void InitPopup (SFSObject parameters, List<Friend> listFriends)
	{

		int level = parameters.GetInt ("l");
		GetChildLabel("LabelLevel").text = level.ToString ();


		// found tracks a friend at level - 1 and found1 a friend at level + 1. The first match for
		// each is used, and the loop stops once both are found. For example, at level 5 with
		// friends at levels 4, 6 and 6, the first two fill the slots.
		bool found = false;
		bool found1 = false;

		foreach (Friend item in listFriends) {

			if(!found && (level - 1) == item.Level){
				found = true;
				friendBeforeObj.SetActive (true);
				friendBeforeText.text = item.Nickname;
				GetChildLabel("LabelUserBeforeLevel").text = item.Level.ToString ();

				avatarBefore.InitImage(item.TalsavikId, 1.3f, 1.3f, 0, Vector2.zero, "Game popups", avatarBefore.GetComponent<tk2dSprite>().SortingOrder - 1, null);
			}

			if(!found1 && (level + 1) == item.Level){
				found1 = true;
				friendAfterObj.SetActive (true);
				friendAfterText.text = item.Nickname;
				GetChildLabel("LabelUserAfterLevel").text = item.Level.ToString ();

				avatarAfter.InitImage(item.TalsavikId, 1.3f, 1.3f, 0, Vector2.zero, "Game popups", avatarBefore.GetComponent<tk2dSprite>().SortingOrder - 1, null);
			}

			if(found){
				if(found1){
					break;
				}
			}
		}

		// Without a matching friend, the bare neighbouring level number is shown instead; for
		// level 5 that is "4" here and "6" below.
		if (!found) {
			levelBeforeObj.SetActive(true);
			int levelBeforeTextValue = (level - 1);
			GameObject.Find("LabelLevelBefore").GetComponent<tk2dTextMesh>().text = string.Empty + levelBeforeTextValue;
		}

		if (!found1) {
			levelAfterObj.SetActive(true);
			int levelAfterTextValue = (level + 1);
			GameObject.Find("LabelLevelAfter").GetComponent<tk2dTextMesh>().text = string.Empty + levelAfterTextValue;
		}

		// Each reward has a description "de" and a quantity "int". Unknown descriptions are
		// ignored, items show only their sprite, and repeated coin or credit entries overwrite the
		// label with the last quantity.
		ISFSArray currentBenefitArray = parameters.GetSFSArray("ben");

		if (currentBenefitArray != null && currentBenefitArray.Size() > 0)
		{
			for(int i = 0; i < currentBenefitArray.Size(); i++){
				var rewardObject = currentBenefitArray.GetSFSObject(i);

				string description = rewardObject.GetUtfString("de");
				int quantity = rewardObject.GetInt("int");
				if (description != null) {
					if(description.Equals("lobby.coins")){
						GetChildLabel("LabelRewardCoins").text = "+" + quantity.ToString();
						coinsSprite.gameObject.SetActive(true);
					}else if(description.Equals("lobby.credits")){
						GetChildLabel("LabelRewardCredits").text = "+" + quantity.ToString();
						creditsSprite.gameObject.SetActive(true);
					}else if(description.Equals("lobby.item")){
						itemSprite.gameObject.SetActive(true);
					}
				}
			}
		}
	}
}
