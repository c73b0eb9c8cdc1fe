/*
 * Lets the player gift bingo cards to the other players in the last joined room. InitLists builds
 * one widget per other player, sorts them into friends and non-friends and lays them out in a
 * horizontal row. The tab buttons and the swipe tabs switch between showing all players and
 * showing friends only. A slider picks how many cards each chosen player gets, and the price is
 * the room's card price times the number of chosen players times that count. Init relies on the
 * slider, labels and client found in OnAwake, and its gift button checks coins and the card limit
 * before sending the request.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.UI.Behaviours;
using TaldaRio.Extensions;
using System.Collections.Generic;
using Sfs2X.Entities;

public class PopupBingoGiftCards : Popup
{
  public GameObject UserWidget;
  
  private BingoGameClient bingoGameClient;
  
  private tk2dTextMesh labelTotalGifts;

  /// <summary>
  /// Cards per chosen player, kept equal to the slider's whole value.
  /// </summary>
  private int totalGifts;
  
  private tk2dTextMesh labelTotalPrice;

  private tk2dTextMesh labelRemainingCards;
  
  private Transform scrollZone;

  private tk2dSprite tabsArrow;

  public List<Button> tabButtons;

  private CheckBox checkAllWidget;

  private Button buttonAll;
  
  private Button buttonFriends;
  
  private Button giftButton;
  
  public List<WidgetUserGiftCard> nonFriends;
  
  public List<WidgetUserGiftCard> friends;
  
  /// <summary>
  /// Players currently ticked; both the total price and the gift request read this list.
  /// </summary>
  public List<WidgetUserGiftCard> selectedPlayers;
  
  /// <summary>
  /// Horizontal distance between neighbouring player widgets.
  /// </summary>
  private float spacingX = 185f;
  
  public Slider slider
  {
    get;
    private set;
  }
  
  protected override void OnAwake()
  {
    base.OnAwake();
    this.bingoGameClient = this.gameClient as BingoGameClient;
    this.nonFriends = new List<WidgetUserGiftCard>();
    this.selectedPlayers = new List<WidgetUserGiftCard>();
    this.scrollZone = this.GetChildTransform("UsersScrollZone");
    ScrollSnap snapWidget = this.GetChildWidget<ScrollSnap>("Body");
    this.tabsArrow = GetChildSprite("Arrow");
    // Removing before adding stops a repeated subscription from calling OnTabsChanged twice.
    snapWidget.OnTabChanged -= OnTabsChanged;
    snapWidget.OnTabChanged += OnTabsChanged;
    if (tabButtons != null)
    {
      for (int i = 0; i < this.tabButtons.Count; i++)
      {
        // A fresh copy per loop pass, because the loop variable is shared by all the closures and
        // would otherwise hold the final count whenever a button is touched.
        int screen = i;
        tabButtons[i].OnTouched += delegate(Button _)
        {
          snapWidget.MoveTo(screen, true);
        };
      }
    }
    this.slider = this.GetChildWidget<Slider>("Slider");
    this.labelTotalGifts = this.GetChildLabel("LabelTotalGifts");
    this.labelTotalPrice = this.GetChildLabel("LabelTotalPrice");
    this.checkAllWidget = GetChildCheckBox("CheckBoxSelectAll");
    this.GetChildButton("ButtonClose").OnTouched = delegate (Button _)
    {
      this.Close();
    };
  }
  
  public void Init(int remainingCardsToGive)
  {
    // The slider runs from 1 to remainingCardsToGive in whole steps and starts at one card.
    this.slider.DefaultValue = 1f;
    this.slider.SliderValue = 1f;
    this.labelTotalGifts.text = this.slider.DefaultValue.ToString();
    this.totalGifts = (int)this.slider.DefaultValue;
    int max = remainingCardsToGive;
    this.slider.Min = 1f;
    this.slider.Max = max;
    this.slider.Continous = true;
    this.slider.Step = 1f;
    this.slider.UnitIncrementButtons = true;

    int cardPrize = bingoGameClient.GetRoomCardPrize();
    // Until the slider moves, the label shows the price of a single card, whatever is selected.
    int totalCost = cardPrize;
    this.labelTotalPrice.text = totalCost.ToString();
    this.labelRemainingCards = this.GetChildLabel("RemainingCardsLabel");
    if (this.labelRemainingCards)
    {
      // Shows how many cards are left, or the out-of-cards title when none remain.
      if (remainingCardsToGive > 0)
      {
        this.labelRemainingCards.text = Locales.Instance.Get("PopupBingoGiftCards.remaining", new object[]
        {
          remainingCardsToGive
        });
      }
      else
      {
        this.labelRemainingCards.text = Locales.Instance.Get("PopupBingoGiftCards.outOfCardsTitle", new object[0]);
      }
    }
    this.slider.OnValueChanged += delegate(float oldValue, float newValue, float sanitizedValue)
    {
      this.labelTotalGifts.text = sanitizedValue.ToString();
      this.totalGifts = (int)sanitizedValue;
      // Recomputed on every slider change from the current selection count.
      totalCost = cardPrize * this.selectedPlayers.Count * this.totalGifts;
      this.labelTotalPrice.text = totalCost.ToString();
      // With more than one player chosen, the limit is shared by integer division: 10 cards left
      // and 3 players give a maximum of 3 each.
      this.slider.Max = ((this.selectedPlayers.Count > 1) ? remainingCardsToGive / selectedPlayers.Count : remainingCardsToGive);
    };
    this.InitLists();
    this.giftButton = this.GetChildButton("ButtonGift");
    this.buttonAll = GetChildButton("ButtonAll");
    this.buttonAll.OnTouched += delegate (Button _)
    {
      // Stops any earlier arrow move and slides the arrow under this tab with an elastic ease,
      // then colours this tab as chosen and the other as not.
      Node node = this.tabsArrow.GetOrAddComponent<Node>();
      node.StopAllActions();
      NodeActionMoveTo moveArrow = NodeActionMoveTo.Create(0.8f, new Vector2(this.buttonAll.transform.localPosition.x, this.tabsArrow.transform.localPosition.y), false, null);
      moveArrow.Interpolator = new Interpolator.ElasticOut(0.7f);
      node.RunAction(moveArrow);
      tk2dBaseSprite selectedSprite = this.buttonAll.GetComponent<tk2dBaseSprite>();
      tk2dTextMesh selectedLabel = this.GetChildLabel(this.buttonAll.name + "/Label");
      // buttonFriends is assigned later in Init, but this handler reads it only when the button is
      // touched.
      tk2dBaseSprite otherSprite = this.buttonFriends.GetComponent<tk2dBaseSprite>();
      tk2dTextMesh otherLabel = this.GetChildLabel(this.buttonFriends.name + "/Label");
      selectedSprite.color = new Color32(27, 48, 115, 255);
      selectedLabel.color = new Color32(255, 172, 0, 255);
      otherSprite.color = new Color32(36, 64, 145, 255);
      otherLabel.color = new Color32(74, 100, 158, 255);
      this.ShowAllPlayersList();
    };
    this.buttonFriends = this.GetChildButton("ButtonFriends");
    this.buttonFriends.OnTouched += delegate (Button _)
    {
      Node node = this.tabsArrow.GetOrAddComponent<Node>();
      node.StopAllActions();
      NodeActionMoveTo moveArrow = NodeActionMoveTo.Create(0.8f, new Vector2(this.buttonFriends.transform.localPosition.x, this.tabsArrow.transform.localPosition.y), false, null);
      moveArrow.Interpolator = new Interpolator.ElasticOut(0.7f);
      node.RunAction(moveArrow);
      tk2dBaseSprite selectedSprite = this.buttonFriends.GetComponent<tk2dBaseSprite>();
      tk2dTextMesh selectedLabel = this.GetChildLabel(this.buttonFriends.name + "/Label");
      tk2dBaseSprite otherSprite = this.buttonAll.GetComponent<tk2dBaseSprite>();
      tk2dTextMesh otherLabel = this.GetChildLabel(this.buttonAll.name + "/Label");
      selectedSprite.color = new Color32(27, 48, 115, 255);
      selectedLabel.color = new Color32(255, 172, 0, 255);
      otherSprite.color = new Color32(36, 64, 145, 255);
      otherLabel.color = new Color32(74, 100, 158, 255);
      this.ShowFriendList();
    };
    this.giftButton.OnTouched = delegate(Button _)
    {
      // The price is computed again at touch time: a card price of 5, 3 players and 2 cards each
      // cost 30 coins.
      int totalCost = cardPrize * this.selectedPlayers.Count * this.totalGifts;
      // If the cost exceeds the player's coins, a warning popup opens and nothing is sent.
      if (totalCost > this.gameClient.Player.UserVariables.Coins)
      {
        this.OpenPopup<PopupSystem>(delegate(PopupSystem p)
        {
          p.Init(Locales.Instance.Get("PopupSystem.ErrorMessage.2", new object[]
          {}), 2, null, false, null, true, null, false, true, PopupSystem.AdviceType.Warning);
        }, null, null, null);
      }
      else
      {
        long[] usersSelected = this.GetUsersSelected();
        // Nothing is sent when no one is selected.
        if (usersSelected.Length > 0)
        {
          // Integer division gives zero when more players are chosen than cards remain, such as 2
          // cards and 3 players, and then a message is shown instead.
          if (remainingCardsToGive / usersSelected.Length <= 0f)
          {
            this.ShowMessage(Locales.Instance.Get("PopupBingoGiftCards.tooMany", new object[]
            {}), null, null, null, true, null, false, true);
          }
          else
          {
            this.bingoGameClient.RequestGiftCards(usersSelected, this.totalGifts);
            this.Close();
          }
        }
      }
    };
  }
  
  protected override void AddDim()
  {
    base.AddDim();
    // Draws the dim one step further back than base.AddDim placed it.
    Dim.SetSortingOrder(Dim.GetSortingOrder() - 1);
  }
  
  public override void IntroTween()
  {
    // Slides in from 1000 below the centre; OutroTween slides back there and then destroys the
    // object.
    base.transform.position = new Vector3(0f, -1000f, 0f);
    NodeActionMoveTo moveIn = NodeActionMoveTo.Create(1f, Vector2.zero, false, Interpolator.Elastic06OutInst);
    base.RunAction(moveIn);
  }
  
  public override void OutroTween()
  {
    NodeActionMoveTo moveOut = NodeActionMoveTo.Create(0.4f, new Vector2(0f, -1000f), false, Interpolator.Elastic06OutInst);
    NodeActionInvoke destroy = NodeActionInvoke.Create(delegate
    {
      UnityEngine.Object.Destroy(base.gameObject);
    });
    NodeActionSequence sequence = NodeActionSequence.Create(new NodeAction[]
    {
      moveOut,
      destroy
    });
    base.RunAction(sequence);
  }
  
  private void InitLists()
  {
    // Makes one widget per room user that is an SFSUser and not the local player, comparing ids
    // from GetTalsavikId.
    List<Sfs2X.Entities.User> playerList = this.bingoGameClient.GetLastJoinedRoom().PlayerList;
    long playerTalsavikId = this.gameClient.GetPlayerTalsavikId();
    List<Friend> friends = this.gameClient.Player.Friends;
    bool isFriend = false;
    for (int i = 0; i < playerList.Count; i++)
    {
      isFriend = false;
      Sfs2X.Entities.SFSUser sfsuser = playerList[i] as Sfs2X.Entities.SFSUser;
      if (sfsuser != null)
      {
        long talsavikId = this.gameClient.GetTalsavikId(sfsuser);
        if (talsavikId != playerTalsavikId)
        {
          GameObject widgetObject = this.InstantiateObject(this.UserWidget, this.scrollZone.gameObject.transform);
          WidgetUserGiftCard widget = widgetObject.GetComponent<WidgetUserGiftCard>();
          widget.Init(talsavikId, playerList[i].Name);
          // Friend status comes from the player's friend list. A user already placed in either
          // list gets no second widget, and the spare widget is destroyed.
          bool alreadyListed = false;
          for (int j = 0; j < friends.Count; j++)
          {
            if (talsavikId == friends[j].TalsavikId)
            {
              isFriend = true;
              break;
            }
          }
          for(int d = 0; d < this.friends.Count; d++)
          {
            if (talsavikId == this.friends[d].userId)
            {
              alreadyListed = true;
              break;
            }
          }
          for(int k = 0; k < this.nonFriends.Count; k++)
          {
            if (talsavikId == this.nonFriends[k].userId)
            {
              alreadyListed = true;
              break;
            }
          }
          if (!alreadyListed)
          {
            if (isFriend)
            {
              this.friends.Add(widget);
            }
            else
            {
              this.nonFriends.Add(widget);
            }
          }
          else
          {
            UnityEngine.Object.Destroy(widgetObject);
          }
        }
      }
    }
    // Starts on the all-players view with select-all unticked.
    ShowAllPlayersList();
    checkAllWidget.Uncheck(true);
    checkAllWidget.OnTouched = delegate (Button _)
    {
      ToggleCheckAll();
    };
  }
  
  /// <summary>
  /// Hides the non-friends and places the friends spacingX apart, starting at the scroll zone's x
  /// position.
  /// </summary>
  private void ShowFriendList()
  {
    for (int i = 0; i < this.nonFriends.Count; i++)
    {
      this.nonFriends[i].SetActive(false);
    }
    for (int j = 0; j < this.friends.Count; j++)
    {
      this.friends[j].SetActive(true);
      this.friends[j].transform.position = new Vector3(this.scrollZone.transform.position.x + this.spacingX * j, friends[j].transform.position.y, 50f);
    }
  }
  
  /// <summary>
  /// Friends fill the first slots and non-friends follow without a gap: with 2 friends, the first
  /// non-friend sits at the scroll zone's x plus 370.
  /// </summary>
  private void ShowAllPlayersList()
  {
    int slot = 0;
    for (int i = 0; i < this.friends.Count; i++)
    {
      this.friends[i].SetActive(true);
      this.friends[i].transform.position = new Vector3(this.scrollZone.transform.position.x + this.spacingX * slot, friends[i].transform.position.y, 50f);
      slot++;
    }
    for (int j = 0; j < this.nonFriends.Count; j++)
    {
      this.nonFriends[j].SetActive(true);
      this.nonFriends[j].transform.position = new Vector3(this.scrollZone.transform.position.x + this.spacingX * slot, nonFriends[j].transform.position.y, 50f);
      slot++;
    }
  }
  
  private void ToggleCheckAll()
  {
    // The selection is rebuilt from scratch: hidden widgets that are ticked go back in as they are,
    // and the visible ones through their Select calls, so the price is recomputed after them.
    this.selectedPlayers = null;
    this.selectedPlayers = new List<WidgetUserGiftCard>();
    foreach (WidgetUserGiftCard widgetUserGiftCard in this.nonFriends)
    {
      if (widgetUserGiftCard.IsActive)
      {
        widgetUserGiftCard.Select(this.checkAllWidget.IsChecked());
      }
      else if (widgetUserGiftCard.IsSelected())
      {
        this.selectedPlayers.Add(widgetUserGiftCard);
      }
    }
    foreach (WidgetUserGiftCard widgetUserGiftCard in this.friends)
    {
      if (widgetUserGiftCard.IsActive)
      {
        widgetUserGiftCard.Select(this.checkAllWidget.IsChecked());
      }
    }
    UpdatePriceLabel();
    this.RefreshSlider();
  }
  
  /// <summary>
  /// Ids follow the order of selectedPlayers, and an empty selection gives an empty array.
  /// </summary>
  private long[] GetUsersSelected()
  {
    long[] userIds = new long[this.selectedPlayers.Count];
    int index = 0;
    foreach (WidgetUserGiftCard widgetUserGiftCard in this.selectedPlayers)
    {
      userIds[index] = widgetUserGiftCard.userId;
      index++;
    }
    return userIds;
  }
  
  /// <summary>
  /// Uses the same price rule as the slider handler, for callers outside it.
  /// </summary>
  public void UpdatePriceLabel()
  {
    int roomCardPrize = bingoGameClient.GetRoomCardPrize();
    int totalCost = roomCardPrize * this.selectedPlayers.Count * this.totalGifts;
    this.labelTotalPrice.text = totalCost.ToString();
  }

  /// <summary>
  /// Raised by the swipe widget. Tabs are matched by name: the one equal to newTab is coloured as
  /// chosen and every other tab is dimmed.
  /// </summary>
  private void OnTabsChanged(GameObject newTab, List<GameObject> tabs)
  {
    Node node = this.tabsArrow.GetOrAddComponent<Node>();
    node.StopAllActions();
    NodeActionMoveTo moveArrow = NodeActionMoveTo.Create(0.8f, new Vector2(newTab.transform.localPosition.x, this.tabsArrow.transform.localPosition.y), false, null);
    moveArrow.Interpolator = new Interpolator.ElasticOut(0.7f);
    node.RunAction(moveArrow);
    for (int i = 0; i < tabs.Count; i++)
    {
      if (tabs[i].name.Equals(newTab.name))
      {
        tk2dBaseSprite newTabSprite = newTab.GetComponent<tk2dBaseSprite>();
        tk2dTextMesh newTabLabel = this.GetChildLabel(newTab.name + "/Label");
        newTabSprite.color = new Color32(27, 48, 115, 255);
        newTabLabel.color = new Color32(255, 172, 0, 255);
      }
      else
      {
        tk2dBaseSprite tabSprite = tabs[i].GetComponent<tk2dBaseSprite>();
        tk2dTextMesh tabLabel = this.GetChildLabel(tabs[i].name + "/Label");
        tabSprite.color = new Color32(36, 64, 145, 255);
        tabLabel.color = new Color32(74, 100, 158, 255);

      }
    }
  }
  
  /// <summary>
  /// Called by ToggleCheckAll once the selection and price have been rebuilt.
  /// </summary>
  public void RefreshSlider()
  {
    this.slider.Resfresh();
  }
}
