using System;
using UnityEngine;
using Sfs2X.Entities.Data;
using TaldaRio;

using Button = TaldaRio.Button;
using TaldaRio.FacebookSDK;
using TaldaRio.Extensions;

/// <summary>
/// Handles the show and the collect of daily bonus.
/// </summary>
public class PopupDailyBonus : Popup
{
    /// <summary>
    /// Assigned in InitButtons but only wired and shown in InitPopup, when a reward carrying the
    /// "f" key is found.
    /// </summary>
    protected Button shareBut;
    /// <summary>
    /// Daily bonus reference.
    /// </summary>
    protected DailyBonus bonus;

    /// <summary>
    /// Particles for better visualization of the reward.
    /// </summary>
    public GameObject particles;

    protected override void OnAwake()
    {
        base.OnAwake();

        InitButtons();
    }

    /// <summary>
    /// Button helper method
    /// </summary> 
    protected virtual void InitButtons()
    {
        // Uses assignment rather than +=, so this replaces any touch handler already set on the
        // close button.
        GetChildButton("ButtonClose").Map(button =>
        {
            button.OnTouched = delegate
            {
                Close();
            };
        });
        var buttonAccept = GetChildButton("ButtonAccept");
        if (buttonAccept != null)
        {
            buttonAccept.OnTouched += delegate
            {
				// The shown flag is set before collecting, so it is already true when
				// CollectDailyBonus runs.
				gameClient.dailyBonusShowed = true;
				gameClient.CollectDailyBonus();

                // We use particles to show a better visualization of the receive of the rewards
                if(particles != null && PersistentSingleton<GameController>.Instance.CurrentScene != null){
                    // The particles are parented to the current scene, not to the popup, so they
                    // keep playing after Close destroys the popup.
                    GameObject p = InstantiateObject(particles, PersistentSingleton<GameController>.Instance.CurrentScene.transform, buttonAccept.transform.position);
                    // We force the sorting order just on top of the popup of daily bonus
                    p.IncSortingOrderRecursively(this.GetSortingOrder());
                    // Destroyed a little after five seconds, whether or not the popup is still
                    // open.
                    Destroy(p, 5.1f);
                }
	
                // Closing here also runs OnDie, which clears dailyBonusOpen so a later bonus can
                // open again.
                Close();
            };
        }
        shareBut = GetChildButton("ButtonShare");
        var buttonInvite = GetChildButton("ButtonInvite");
        if (buttonInvite != null)
        {
            buttonInvite.OnTouched += delegate
            {
                gameClient.ShareGame();
            };
        }
    }

    public virtual void InitPopup(DailyBonus bonus)
    {
		// Guard against a second popup: only the first InitPopup call fills the content, and any
		// later one closes itself.
		if (!gameClient.dailyBonusOpen)
		{
			gameClient.dailyBonusOpen = true;

	        this.bonus = bonus;

	        try{
		        // Collection with the daily bonus reward
	            ISFSArray collection = this.bonus.GetCollection("db", new SFSArray()) as ISFSArray;
	            // Has reward every time?
				bool repeated = this.bonus.GetBool("5DayRepeated", false);

	            // Progress state for the day widgets: -1 before today's entry, 0 on today's entry,
	            // 1 on the entry after it, and 2 for all entries after that. For example, if today
	            // is index 2, days 1 and 2 get -1, day 3 gets 0, day 4 gets 1 and day 5 gets 2.
	            int indexShow = -1;
	            // Check each reward and update it
	            for (int i = 0; i < collection.Size(); i++)
	            {
	                // Daily reward
	                ISFSObject reward = collection.GetSFSObject(i);

	                ISFSArray array = reward.GetSFSArray("b");
	                
	                // Get the money and the currency of the reward.
	                int value = 0;
	                // Stays 0 when the "b" array has only one entry.
	                int friendsReward = 0;
	                string currency = null;
	                // A missing or empty "b" array leaves value at 0 and currency at null, and the
	                // day is still drawn with those values.
	                if(array != null && array.Size() >= 1){
	                	ISFSObject ro = array.GetSFSObject(0);
		                value = ro.GetInt("int");
		                currency = ro.GetUtfString("de");
		                if(array.Size() > 1){
		                	ro = array.GetSFSObject(1);
		                	friendsReward = ro.GetInt("int");
		                }
	                }

	                // Check if the reward has the Friend reward entry, to show today price if not it will be known as yesterday's reward
	                if (reward.ContainsKey("f"))
	                {
	                	// Setup the currency sprite on the today's price
	                	tk2dSprite spriteCurrency = GetSprite("SpriteTodaysPrice");
						// Set up the currency sprite
				        if("lobby.credits".Equals(currency)){
				        	// Only the credits sprite is set; for any other currency the sprite
				        	// keeps whatever the prefab has.
				        	spriteCurrency.SetSprite("item_creditos_grande");
				        }

				        // Update the reward value of today price
				        if(value != 0){
				            // With a zero value the label keeps its prefab text.
				            tk2dTextMesh labelValue = GetLabel("LabelTodaysPrice");
				            labelValue.text = value.ToStringLocale();
				        }

				        int numFriends = reward.GetInt("f");
				        int rewardByFriend = reward.GetInt("cf");
						// Update all the reward levels and total reward
			            tk2dTextMesh labelNumFriends = GetLabel("LabelNumFriends");
			            labelNumFriends.text = numFriends.ToString();
			            tk2dTextMesh labelRewardbyFriends = GetLabel("LabelFriendsPrice");
			            labelRewardbyFriends.text = rewardByFriend.ToStringLocale();
			            tk2dTextMesh labelValueTotal = GetLabel("LabelFriendsTotal");
			            // Total friend bonus is the friend count times the per-friend reward, for
			            // example 3 friends at 500 each gives 1,500.
			            labelValueTotal.text = (numFriends * rewardByFriend).ToStringLocale();

			            // Mark the step of the current rewards to update the progress bar correctly 
		                indexShow = 0;

		                // Show the share button
		                shareBut.gameObject.SetActive(true);
		                // Uses += and is never removed, so each reward with "f" adds one more post
		                // handler. The share text captures this day's value.
		                shareBut.OnTouched += delegate {
							string presentName = Locales.GetInstance().Get("game.presentationName");
		                	string title = Locales.GetInstance().Get("PopupDailyBonus.ShareTitle", presentName, value.ToStringLocale(), presentName);
		                	string description = Locales.GetInstance().Get("PopupDailyBonus.ShareDescription");
		                	FacebookController.PostFeed(title, description);
		                };
	                }

	                // Setup all days
	                int day = i + 1;
	                // For some reason if we are guest we show a different day 5 where the message is different because the bonus on that day changes
	                string namedrawer = MiscExt.Fmt("Day{0}", day);
	                DailyBonusDayWidget drawer;
	                // This is a complexity generated by the reward based on guest or not and that we change the text on day 5 and that each of them have a different bonus on it.
	                if(day == 5){
		                DailyBonusDayWidget day5 = GetWidget<DailyBonusDayWidget>(namedrawer);
		                DailyBonusDayWidget day5guest = GetWidget<DailyBonusDayWidget>(MiscExt.Fmt("{0}_Guest", namedrawer));
	                	bool isguest = PersistentSingleton<GameClient>.Instance.IsGuest();
	                	day5.SetActive(!isguest);
	                	day5guest.SetActive(isguest);
	                	// We select the object that applies with the guest check
	                	drawer = isguest ? day5guest : day5;
	                }else{
						drawer = GetWidget<DailyBonusDayWidget>(namedrawer);	
	                }
					// The boolean argument is passed to PSLog.D, and the returned delegate is
					// called with the formatted message.
					PSLog.D(CommonLogCategories.CoreGameplay, true).Invoke(PSLog.Format("Day: {0}, {1}", day, drawer));
					drawer.updateInfo(indexShow, value, currency ,day, friendsReward, repeated);
					
					// Update the index to show for the progress bar
	                if (indexShow == 0)
	                {
						indexShow = 1;
	                }else if(indexShow == 1){
	                	indexShow = 2;
	                }
	            }

	            // Extra benefits, mostly used on the payment but we show it if exists.
	            UpdateExtraBenefits(this.bonus.GetCollection("extraBenefits") as ISFSArray);
	        }catch(System.Exception e){
	            // Any failure while parsing or drawing closes the popup instead of leaving it half
	            // filled.
	            Debug.LogError(":DailyBonus: Failed to show daily bonus, check for the exception below.");
	            Debug.LogException(e);
	            Close();
	        }

		}else{
			// This Close runs OnDie, which sets dailyBonusOpen back to false even though the first
			// popup is still open.
			Debug.LogError(":DailyBonus: Already open so we will close the duplciated popup.");
			this.Close();
		}
    }

    protected override void OnDie()
    {
        base.OnDie();
	
    	// Set as not open the daily bonus popup.
        if(gameClient!=null){
            // gameClient can already be null during teardown, so it is checked before the flag is
            // reset.
            gameClient.dailyBonusOpen = false;
        }

    }

    /// <summary>
    /// Both panels start hidden and only a non-zero coins or credits entry shows one. When several
    /// entries share a currency, the last one wins the label.
    /// </summary>
    private void UpdateExtraBenefits(ISFSArray benefits){
        tk2dSprite spriteCoins = GetChildSprite("PanelExtraBonusCoins");
        spriteCoins.SetActive(false);
        tk2dSprite spriteCredits = GetChildSprite("PanelExtraBonusCredits");
        spriteCredits.SetActive(false);
        if(benefits != null && benefits.Size() > 0){
            tk2dTextMesh labelCoins = GetChildLabel("LabelCoinsExtraBonus");
            tk2dTextMesh labelCredits = GetChildLabel("LabelCreditsExtraBonus");
            int value = 0;
            string currency = null;
            for (int i = 0; i < benefits.Size(); i++)
            {
                ISFSObject benefit = benefits.GetSFSObject(i);

                // Money of the reward.
                value = benefit.GetInt("int");

                // Currency of the reward.
                currency = benefit.GetUtfString("de");

                // Mostly useful when used on IAP.
                if(value != 0){
                    if("lobby.coins".Equals(currency)){
                        spriteCoins.SetActive(true);
                        labelCoins.text = value.ToStringLocale();
                    }else if("lobby.credits".Equals(currency)){
                        spriteCredits.SetActive(true);
                        labelCredits.text = value.ToStringLocale();
                    }
                }
            }
        }
    }

}
