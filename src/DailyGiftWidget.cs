/*
 * Shows one daily-gift choice and ties its choose button to the social action that earns it. Init
 * fills the label and icon from a Benefit, then installs a touch handler that depends on the
 * RewardType. On success a handler requests the reward from the server, opens
 * PopupDailyGiftReceived and closes PopupDailyGift. For invites, friends are loaded into
 * listFacebookFriends during Init. A touch splits them into batches of 50, which a coroutine on
 * the GameController sends one at a time. The flags giveReward and inviteQueueFinished are shared
 * between the invitation callback and that coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using Facebook.Unity;
using TaldaRio.REST;
using TaldaRio.FacebookSDK.MiniJSON;
using UnityEngine;


public class DailyGiftWidget : Widget {
	public enum RewardType { FBLogin, Permissions, Share, InviteFriends, Video, LoginGoogle };

	public ShaderPreset normalPreset;
	public ShaderPreset creditsPreset;

	private tk2dTextMesh labelDescription;
	private tk2dSprite spriteItem;
	private Button chooseButton;

	private int id;
	private RewardType reward;
	
	private bool giveReward;

	private List<FacebookFriend> listFacebookFriends = new List<FacebookFriend>(0);

	/// <summary>
	/// Queue of friend-id batches built by InviteFriends and read by ProcessInviteQueue, each
	/// holding at most 50 ids.
	/// </summary>
	private List<List<string>>	friendsToInvite;
	/// <summary>
	/// Set by ProcessInviteQueue after its last send call; the invite reward is granted only in a
	/// callback that sees it true.
	/// </summary>
	private bool				inviteQueueFinished;

	protected override void OnAwake()
	{
		base.OnAwake();

		this.labelDescription = this.GetChildLabel("LabelDescription");
        this.spriteItem = this.GetChildSprite("Item");
        this.chooseButton = this.GetChildButton("ButtonChoose");
		this.PropagateTouch = true;
		this.PropagateTouchPassThrough = true;
	}

	public void Init(Benefit benefit, RewardType typeOfReward)
	{
		this.id = benefit.GetId();
		this.reward = typeOfReward;

		switch (benefit.Description)
		{
			case Benefit.BenefitDesc.LobbyItem :
				var item = benefit.GetValue() as TaldaRio.Item;

				this.labelDescription.text = item.Title;
				// The store graphic is downloaded onto the item sprite's GameObject and cached
				// with an expiry time.
				DownloadImage(item.StoreGraphic, spriteItem.gameObject, DownloadController.CacheType.ExpireTime, null, default(Vector2), (result, go) => {
				});
			break;

			case Benefit.BenefitDesc.LobbyCoins:
				this.labelDescription.text = Locales.Instance.Get("Generic.Currency.Coins") + "\n" + benefit.GetValue();
				spriteItem.SetSprite("coins");
				break;
			case Benefit.BenefitDesc.LobbyCredits:
				this.labelDescription.text = Locales.Instance.Get("Generic.Currency.Credits") + "\n" + benefit.GetValue();
				spriteItem.SetSprite("credits");
				break;
		}
			
		switch (this.reward)
		{
			case RewardType.FBLogin:
				chooseButton.OnTouched = _ =>
				{
					// Only the first benefit id chosen this way is stored; later touches leave the
					// key unchanged.
					if (!PlayerPrefs.HasKey("dailyGift.facebook"))
						PlayerPrefs.SetInt("dailyGift.facebook", id);

					GameController.Instance.Connection.MatchFacebookAccount(success=>
					{
						if (success)
						{
							GameController.GetCurrentScene().Map(currentScene => currentScene.OpenPopupUnique<PopupDailyGiftReceived>(p => p.Init(benefit, typeOfReward)));
							GameClient.Instance.RequestHaveRewardAction("social.dailyGift", 0);
						}
						
						// The gift popup closes whether or not the account match succeeded.
						this.ClosePopup<PopupDailyGift>();
					});
				};
				break;

			case RewardType.InviteFriends:
				// Friends are fetched at Init time so the list is ready when the button is
				// touched.
				this.GetFacebookFriends();

				chooseButton.OnTouched = _ =>
				{
					// Both flags are cleared on each touch so a result left over from an earlier
					// run cannot grant the reward.
					this.giveReward = false;
					this.inviteQueueFinished = false;
					InviteFriends(res =>
					{
						if (res)
						{
							this.giveReward = true;
						}

						// This callback runs once per batch sent. The reward path runs only when
						// some batch reported success and the queue has finished, and it clears
						// both flags first so it fires once.
						if (this.giveReward && this.inviteQueueFinished)
						{
							this.giveReward = false;
							this.inviteQueueFinished = false;
							// GetInt returns 0 for a missing key, so the first successful invite
							// stores 1.
							int invitations = PlayerPrefs.GetInt("dailyGift.invite");
							invitations++;
							PlayerPrefs.SetInt("dailyGift.invite", invitations);
							gameClient.RequestLobbyAction("social.dailyGift", 10, id);
							GameController.GetCurrentScene().Map(currentScene => currentScene.OpenPopupUnique<PopupDailyGiftReceived>(p=>p.Init(benefit, typeOfReward)));
							ClosePopup<PopupDailyGift>();
						}
					});
				};
				break;

			case RewardType.LoginGoogle:
				chooseButton.OnTouched = _ =>
				{
				};
				break;

			case RewardType.Permissions:
				chooseButton.OnTouched = _ =>
				{
					var cu = GameController.Instance.FBController;
					// publish_actions is checked first (flag false), then the read scopes (flag
					// true); the reward is requested only if both checks reach their success
					// action.
					cu.CheckScopeAndRun("publish_actions", false, () =>
					{
						cu.CheckScopeAndRun("email,user_birthday,user_friends", true, () =>
						{
							gameClient.RequestLobbyAction("social.dailyGift", 10, id);
							GameController.GetCurrentScene().Map(currentScene => currentScene.OpenPopupUnique<PopupDailyGiftReceived>(p=>p.Init(benefit, typeOfReward)));
							ClosePopup<PopupDailyGift>();
						}, null);
					}, null);
				};
				break;

			case RewardType.Share:
				chooseButton.OnTouched = _ =>
				{
					// Public standard sharing
					FacebookController.ShareStandard(res =>
					{
						// A share counts only when the raw result has no "cancelled":true marker
						// and the error is empty.
						if (!res.RawResult.Contains("\"cancelled\":true") && string.IsNullOrEmpty(res.Error))
						{
							gameClient.RequestLobbyAction("social.dailyGift", 10, id);
							PlayerPrefs.DeleteKey("dailyGift.video");
							GameController.GetCurrentScene().Map(currentScene=>currentScene.OpenPopupUnique<PopupDailyGiftReceived>(p=>p.Init(benefit, typeOfReward)));
							ClosePopup<PopupDailyGift>();
						}
					});
				};
				break;

			case RewardType.Video:
				chooseButton.OnTouched = _ =>
				{
				};
				break;

            default:
                Debug.LogError("Reward not supported.");
                break;
		}
	}

	private void GetFacebookFriends()
	{
		// Friends are loaded only for a Facebook login; otherwise the list stays empty and
		// InviteFriends queues no batches.
		if (GameController.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook)
		{
			GameController.GetInstance().FBController.ListInvitableFriends(result =>
			{
				// graph is null on an error or an empty raw result; otherwise it is the parsed
				// JSON object.
				var graph = string.IsNullOrEmpty(result.Error) ? 
					!string.IsNullOrEmpty(result.RawResult) ? 
						Json.Deserialize(result.RawResult) as Dictionary<string, object> : null : null;


				List<object> resultFriends = (graph != null) ? graph["data"] as List<object> : null;

				if (resultFriends != null && resultFriends.Count > 0)
				{
					ParseFriends(resultFriends);
				}
			}, 
			() =>
			{
				PSLog.L(CommonLogCategories.Gifts).Invoke(PSLog.Format("Failed to load friends"));
			});
		}
	}

	private void ParseFriends(List<object> friends)
	{
		// The list is replaced, not appended to, so a repeated fetch does not duplicate friends.
		listFacebookFriends = new List<FacebookFriend>(friends.Count);

		if (friends.Count > 0)
		{
			// Each element is cast to Dictionary<string, object> by the foreach; an element of
			// another type throws InvalidCastException.
			foreach (Dictionary<string, object> dict in friends)
			{
				var newFriend = new FacebookFriend (dict);
				listFacebookFriends.Add (newFriend);
			}
		}
	}

    private void InviteFriends(Action<bool> callback)
    {
		// Batches hold up to 50 ids; for example 120 friends give batches of 50, 50 and 20.
		friendsToInvite = new List<List<string>>();

		List<string> currInvitationBatch = new List<string>();
		int currBatchSize = 0;

		if (listFacebookFriends.Count > 0)
		{
			for (int i = 0; i < listFacebookFriends.Count; ++i)
			{
				var f = listFacebookFriends [i];

				// Add current friend to the current batch
				currInvitationBatch.Add (f.id);
				++currBatchSize;

				// Set a maximum of 50 friends sent with Invitation to avoid problems
				if (currBatchSize == 50)
				{
					// Add this batch to the queue
					friendsToInvite.Add (currInvitationBatch);

					// Create a new invitation batch;
					currInvitationBatch = new List<string>();
					currBatchSize = 0;
				}
			}
		}

		// Check if we have any batch left and add it to the queue
		if (currBatchSize != 0)
		{
			friendsToInvite.Add(currInvitationBatch);
		}

        // The coroutine is started on the GameController singleton, so it is tied to that object's
        // lifetime rather than this widget's.
        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.StartCoroutine(ProcessInviteQueue(callback));
    }

	private IEnumerator ProcessInviteQueue(Action<bool> callback)
	{
		int timesToSendInvitation = friendsToInvite.Count;
		List<string> currentBatch = new List<string> ();
		var fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;

		if (timesToSendInvitation > 0)
		{
			// Input stays blocked from the first send until the last send call; with no batches it
			// is never blocked.
			Scene.BlockInputStatic ();

			for (int i = 0; i < timesToSendInvitation; ++i)
			{
				// Waits frame by frame while an invitation is still being sent or the client is
				// pausing, so batches go out one at a time.
				while (fbController.isSendingInvitation || PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsPausedInProgress)
				{
					yield return null;
				}

				currentBatch = this.friendsToInvite [i];
				fbController.SendInvitation (Locales.GetInstance().Get("Facebook.Invitation"), currentBatch.ToArray (), callback);
				// ToArray has already copied the ids, so clearing this list, which is also the
				// entry in friendsToInvite, does not change what was sent.
				currentBatch.Clear();
			}
				
			Scene.UnblockInputStatic ();
		}

		// Also set when there were no batches; in that case no send happens, so the callback is
		// never invoked.
		inviteQueueFinished = true;
		yield return null;
	}
}
