/*
 * Shows a paged, selectable list of the player's invitable Facebook friends and sends invitations
 * to the selected ones in batches. Init wires the invite button and stores the callbacks, then
 * RefreshSocialUI asks for invitable friends when the login type is Facebook. A non-empty reply
 * creates PlayerPerPage reusable widgets, parses each entry into a FacebookFriend, draws the first
 * page and selects everyone. The left and right buttons move posFriendList by one page and redraw
 * the same widgets. Inviting groups the selected ids into batches of at most 50, and a coroutine
 * sends them one at a time, blocking input until every answer arrives, then reports success or
 * cancel and closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Facebook.Unity;

using TaldaRio;
using TaldaRio.FacebookSDK;
using TaldaRio.FacebookSDK.MiniJSON;
using TaldaRio.Extensions;

using UnityEngine;

public class PopupInviteFriends : Popup
{
	public GameObject InviteFriendsFriendWidget;
	public int PlayerPerPage = 10;

	/// <summary>
	/// Index in listFacebookFriends of the friend shown in the first widget slot; it moves in steps
	/// of PlayerPerPage.
	/// </summary>
	private int posFriendList;
	
	private Action<string, List<string>> onInviteSuccess;
	private Action onInviteCancel;
	private Action<Exception> onInviteFailure;
	
	/// <summary>
	/// Pool of page slots that is reused for every page instead of one widget per friend.
	/// </summary>
	private List<InviteFriendsFriendWidget> listFriendsWidget = new List<InviteFriendsFriendWidget>(0);
	
	private List<FacebookFriend> listFacebookFriends = new List<FacebookFriend>(0);
	
	private bool isLoggedIn;

	private GridLayout virtualListFriends;

	public Button ButtonClose;
	public CheckBox CheckBoxSelectAll;
	public Button ButtonRight;
	public Button ButtonLeft;

    /// <summary>
    /// Batches of selected friend ids, built by InviteFriends and read in order by
    /// ProcessInviteQueue.
    /// </summary>
    private List<List<string>> friendsToInvite;
    
	protected override void OnAwake()
	{
		base.OnAwake();

		virtualListFriends    = GetChildWidget<GridLayout>("VirtualListFriends");
		
		// Closing with the close button counts as a cancel, so onInviteCancel runs before the
		// popup closes.
		ButtonClose.Map(b => b.OnTouched += (Button) => { OnInviteCancel(); Close(); });
		CheckBoxSelectAll.Map(c => c.OnTouched += (Button) => { CheckAll(); });
		ButtonRight.Map(b => b.OnTouched += (Button) => { ButtonRightPressed(); });
		ButtonLeft.Map(b => b.OnTouched += (Button) => { ButtonLeftPressed(); });
	}
	
	/// <summary>
	/// The handler is added with +=. A null callback is replaced by a no-op because
	/// ProcessInviteQueue calls it for every answer without checking for null.
	/// </summary>
	public void Init(Action<string, List<string>> onSuccess = null, Action onCancel = null, Action<Exception> onFailure = null, Action<bool> callback = null)
	{
		GetChildButton("ButtonInvite").OnTouched += (Button) => {
			if (callback != null) {
				InviteFriends (callback);
			} else {
				InviteFriends (res => { });
			}
		};
		
		listFriendsWidget = new List<InviteFriendsFriendWidget>(PlayerPerPage);
		posFriendList = 0;
		
		onInviteSuccess = onSuccess;
		onInviteCancel  = onCancel;
		onInviteFailure = onFailure;
		
		GetChildTransform("PanelFriends").gameObject.SetActive(false);
		GetChildLabel("LabelFacebook").text = Locales.Instance.Get("PopupInviteFriends.LoadingFriends");

		// Players not logged in with Facebook get no friends box at all.
		if (GameController.Instance.Connection.CurrentLoginType != TalsavikConnection.LoginType.Facebook) {
			GameObject friendsBoxGo = GetChildGameObject("FriendsBox");
			if (friendsBoxGo) {
				friendsBoxGo.SetActive(false);
			}
		}
		
		RefreshSocialUI();
	}

	/// <summary>
	/// When center is true, the title goes to the fixed local position (0, 221). Otherwise it
	/// copies the local position of the scene object named VirtualTitlePosition.
	/// </summary>
	private void AdjustTitleLable(bool center) {
		tk2dTextMesh titleLable = GetChildLabel ("LabelTitle");
		if (center) {
			titleLable.transform.localPosition = new Vector2 { x = 0f, y = 221 } ;
		} else {
			GameObject titleVirtualGo = GameObject.Find ("VirtualTitlePosition");
			titleLable.transform.localPosition = titleVirtualGo.transform.localPosition;
		}
	}

    
    private void RefreshSocialUI()
    {
        // No UI is touched once the popup has started closing.
        if (IsClosing) {

            return;
        }

        AdjustTitleLable (true);
        if (GameController.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook)
        {
            GetChildLabel("LabelFacebook").Map(l => l.text = Locales.Instance.Get("PopupInviteFriends.LoadingFriends"));
            
            GameController.GetInstance().FBController.ListInvitableFriends(result => {
                
                try
                {
                    // The result is null when the reply has an error or an empty raw body, and
                    // that leads to the error label below. A reply without a "data" key throws
                    // from the dictionary indexer, which the catch below logs.
                    var resultDictionary = string.IsNullOrEmpty(result.Error) ? !string.IsNullOrEmpty(result.RawResult) ? Json.Deserialize(result.RawResult) as Dictionary<string, object> : null : null;

                    var friends = resultDictionary != null ? resultDictionary["data"] as List<object> : null;

                    if (friends == null) {
                        GetChildLabel ("LabelFacebook").Map (Label => 
                            Label.text = Locales.Instance.Get ("PopupInviteFriends.LoadingFriendsError"));
                        AdjustTitleLable (true);
                    } else if (friends.Count > 0) {
                        GetChildGameObject ("PanelFacebook").Map (go => go.SetActive (false));
                        GetChildGameObject ("PanelFriends").Map (go => go.SetActive (true));

                        // Widgets must exist before DrawFriends fills them. The checkbox is
                        // checked before CheckAll because CheckAll reads its state to decide the
                        // selection.
                        InitFriendsList ();
                        ParseFriends (friends);
                        DrawFriends ();                   

                        CheckBoxSelectAll.Check (true);
                        CheckAll ();
                        AdjustTitleLable (false);
                    } else {
                        GetChildLabel ("LabelFacebook").Map (Label =>
                            Label.text = Locales.Instance.Get ("PopupInviteFriends.NoInvitableFriends"));
                    }

                } catch (Exception e)
                {
                    DebugUtils.LogException(e);
                }    
                
                
            }, () => {
                // Second callback: the request itself failed.
                GetChildLabel("LabelFacebook").Map(l => l.text = Locales.Instance.Get("PopupInviteFriends.FailedToLoadFriends"));
            });

            // Set as soon as the request is made, without waiting for the friend list; a null
            // friend list shows "0".
            GetChildLabel("FriendsNum").Map(l => l.text = gameClient.Player.Friends != null ? gameClient.Player.Friends.Count.ToString() : "0");
        }
        else
        {
            GameObject friendsBox = GetChildGameObject("FriendsBox");

            if (friendsBox) {
                friendsBox.SetActive(false);
            }
        }
    }

	private void ParseFriends(List<object> friends)
	{
		// Replaces any earlier list. Each element is cast to a dictionary in the foreach, and any
		// other type throws an exception that RefreshSocialUI's catch logs.
		listFacebookFriends = new List<FacebookFriend>(friends.Count);
		
		foreach (Dictionary<string, object> dict in friends)
		{
			FacebookFriend f = new FacebookFriend(dict);			
			listFacebookFriends.Add(f);
		}
	}
	
	private void InitFriendsList()
	{
		for (int i = 0; i < PlayerPerPage; i++)
		{
			// Each slot is parented to the grid, its scale is reset to one, and it stays hidden
			// until DrawFriends decides whether it has a friend to show.
			GameObject child = InstantiateObject(InviteFriendsFriendWidget, virtualListFriends.transform);
			child.transform.localScale = Vector3.one;
			
			InviteFriendsFriendWidget ifw = child.GetComponent<InviteFriendsFriendWidget>();
			ifw.gameObject.SetActive(false);
			
			listFriendsWidget.Add(ifw);
		}
		
		virtualListFriends.LayoutLater();
	}
	
	private void DrawFriends()
	{
		UpdateButtonsState();
		
		// Slot k shows friend posFriendList + k if that friend exists, otherwise it is hidden. For
		// example, with 23 friends, 10 per page and posFriendList 20, slots 0–2 show friends 20–22
		// and slots 3–9 are hidden.
		int posEndFriendList = posFriendList;
		
		foreach (InviteFriendsFriendWidget ifw in listFriendsWidget)
		{
			if (listFacebookFriends.Count > posEndFriendList)
			{
				ifw.gameObject.SetActive(true);
				ifw.Init(listFacebookFriends[posEndFriendList], defaultZ,	posEndFriendList);
				posEndFriendList++;
			}
			else
			{
				ifw.gameObject.SetActive(false);
				posEndFriendList++;
			}
		}
	}

	private void UpdateButtonsState()
	{
		// Left shows only after the first page, and right only while friends remain past this
		// page. With 23 friends and 10 per page: at 10, 23 > 20 shows right; at 20, 23 > 30 hides
		// it.
		ButtonLeft .gameObject.SetActive(posFriendList > 0);
		ButtonRight.gameObject.SetActive(listFacebookFriends.Count > posFriendList + PlayerPerPage);
	}

	/// <summary>
	/// Applies the checkbox state to every friend, including those on other pages, and to every
	/// slot widget.
	/// </summary>
	private void CheckAll()
	{
        if (listFacebookFriends != null)
		{
			bool isSelectedAll = CheckBoxSelectAll.IsChecked();
			
			foreach (FacebookFriend ff in listFacebookFriends)
			{
				ff.Select(isSelectedAll);
			}

			foreach (InviteFriendsFriendWidget ifw in listFriendsWidget)
			{
				ifw.Select(isSelectedAll);
			}
		}
	}

	/// <summary>
	/// counter counts the ids in the current batch, and a full batch of 50 is pushed and restarted.
	/// For example, 120 selected friends give batches of 50, 50 and 20, while no selection leaves
	/// friendsToInvite empty.
	/// </summary>
	private void InviteFriends(Action<bool> callback)
    {
		friendsToInvite = new List<List<string>> ();
		List<string> sentenceOfInvites = new List<string>();
		List<string> totalFriendsInvited = new List<string>();
		int counter = 0;
		foreach (FacebookFriend ff in listFacebookFriends)
		{
			if (ff.selected)
			{
				sentenceOfInvites.Add(ff.id);
                totalFriendsInvited.Add(ff.id);
				counter++;
			}
			if(counter == 50)
			{
				friendsToInvite.Add(sentenceOfInvites);
				sentenceOfInvites = new List<string>();
				counter = 0;
			}
        }
		if(counter != 0){
			friendsToInvite.Add(sentenceOfInvites);
		}

		StartCoroutine (ProcessInviteQueue (callback, totalFriendsInvited));
	}

	/// <summary>
	/// Sends the batches in order. Input stays blocked from the first send until the number of
	/// answers equals the number of batches.
	/// </summary>
	private IEnumerator ProcessInviteQueue(Action<bool> callback, List<string> totalFriendsInvited)
	{
		int timesToSendInvitation = friendsToInvite.Count;
		List<string> inviteList = new List<string>();
		FacebookController fbController = GameController.Instance.FBController;
		bool lastSucceeded = true;
		int answered = 0;

		Scene.BlockInputStatic ();
		for (int i = 0; i < timesToSendInvitation; i++){
			// Waits until the controller has finished the previous request and the client is not
			// paused, so only one invitation request is in flight.
			while (fbController.isSendingInvitation || GameClient.Instance.IsPausedInProgress) {
				yield return null; // wait a frame until it's idle or finish
			}
			// inviteList is the same list object stored in friendsToInvite. ToArray copies its ids
			// before the Clear below empties that stored batch.
			inviteList = friendsToInvite[i];
			// Every answer records the latest result, counts it and is forwarded to the caller's
			// callback.
			fbController.SendInvitation (
				Locales.Instance.Get ("Facebook.Invitation"),
				inviteList.ToArray (),
				res => { lastSucceeded = res; answered++; callback (res); }
			);
			inviteList.Clear();
		}
		// Waits for the last request's answer; isSendingInvitation stays set until its success
		// popup closes, which blocked input would never allow.
		while (answered < timesToSendInvitation) {
			yield return null;
		}
		Scene.UnblockInputStatic ();
		// Success needs at least one selected friend and a successful last answer; earlier batch
		// failures do not change the outcome. With nothing selected, no request is sent and cancel
		// is reported.
		if (totalFriendsInvited.Count > 0 && lastSucceeded) {
			OnInviteSuccess (string.Empty, totalFriendsInvited);
		} else {
			OnInviteCancel ();
		}
		Close ();
		yield return null;
	}
    
	private int GetNumFriendsChecked()
	{
		int counter = 0;
		
		foreach (FacebookFriend ff in listFacebookFriends)
		{
			if (ff.selected)
				counter++;
		}
	
		return counter;
	}
	
	/// <summary>
	/// There are no bounds checks here; paging stays in range only because UpdateButtonsState hides
	/// each button at its end of the list.
	/// </summary>
	private void ButtonLeftPressed ()
	{
		posFriendList -= PlayerPerPage;
		DrawFriends ();
	}
	
	private void ButtonRightPressed ()
	{
		posFriendList += PlayerPerPage;
		DrawFriends ();
	}
	
	/// <summary>
	/// Notifies the game client's OnFriendsInvited with the number of invited ids, then the caller.
	/// The queue always passes an empty requestId.
	/// </summary>
	private void OnInviteSuccess(string requestId, List<string> to)
	{
		PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("????? OnInviteSuccess id {0}, send to {1}", requestId, to.Count));

		if (gameClient.OnFriendsInvited != null)
		{
			gameClient.OnFriendsInvited(to.Count);
		}

		if (onInviteSuccess != null)
		{
			onInviteSuccess(requestId, to);
		}
	}

	private void OnInviteCancel()
	{
		PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("????? OnInviteCancel"));

        if (onInviteCancel != null) {
			onInviteCancel();
		}
	}
	
	private void OnInviteFailure(Exception exception)
	{
		PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("????? OnInviteFailure"));

		if (onInviteFailure != null) {
			onInviteFailure(exception);
		}
	}
}
