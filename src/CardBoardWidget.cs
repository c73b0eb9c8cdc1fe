/*
 * A pooled, tappable bingo card. It builds its lines from a byte array and keeps a title showing
 * how many numbers the player still needs for the next prize. Init splits the data into lines for
 * the CardLineWidgets. UpdateBoardState picks the bingo or tombola title rule by room type, then
 * switches the animated background and the scene's hot-card list. ResetWidget runs when the pool
 * takes the card back.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Scripts.Popups;
using static TaldaRio.GameObjectPool;
using Bingo.SFX;
using System.Linq;

public class CardBoardWidget : Button, IPooledGameObject {

  // colors
  public Color UnmarkedLabel;
  public Color MarkedLabel;

  // constatns
  public const int CELLS_PER_LINE = 5;
  public const int LINES_PER_CARD = 3;

  // class members
  public byte CardId { get; private set; }
  public bool IsBought { get; private set; }
  public bool IsInitialized { get; private set; }
  private tk2dTextMesh labelTitle;
  [System.NonSerialized]
  public CardLineWidget[] CardLines = new CardLineWidget[0];
  private BingoGameClient.BingoGameMode roomType;
  private List<BingoWinners.Type> listPrices;
  private int remainingCells = 9;
  public int CardPos { get; set; }
  public int RemainingCells { get => remainingCells; private set => remainingCells = value; }
  [System.NonSerialized]
  public CardCellWidget[] CellPool = new CardCellWidget[0];
  /// <summary>
  /// Null when no GameController exists or its current scene is not a BingoGameScene, which is why
  /// callers check it before using scene state.
  /// </summary>
  public static BingoGameScene BingoScene => PersistentSingleton<GameController>.Instance != null ? PersistentSingleton<GameController>.Instance.CurrentScene as BingoGameScene : null;

  // components
  tk2dBaseSprite cardSprite;
  GameObject animatedSprite;

  protected override GameObject GetScaleGameObject() {
    return cardSprite.gameObject;
  }

  protected override Vector2 GetDefaultScale() {
    return Vector2.one;
  }

  protected override void OnAwake() {
    base.OnAwake();

    labelTitle = GetChildLabel("LabelTitle");
    labelTitle.text = string.Empty;
    RemainingCells = 0;

    // Cells and lines are gathered once from the children; each line indexes CellPool by position,
    // so child order defines the grid.
    CellPool = GetComponentsInChildren<CardCellWidget>();
    CardLines = GetComponentsInChildren<CardLineWidget>();
    cardSprite = this.GetChildWidget<tk2dBaseSprite>("MainPanel");
    animatedSprite = GetChildGameObject("AnimatedBackground");
  }

  public void Init(byte[] data, bool bought, List<BingoWinners.Type> listPrices, BingoGameClient.BingoGameMode roomType) {
    this.listPrices = listPrices;
    this.roomType = roomType;

    IsInitialized = true;
    // Data shorter than 16 bytes leaves CardId and the lines as they were, and only the bought
    // flag is applied.
    if(data.Length >= 16) {
      CardId = data[0];
      labelTitle.text = string.Empty;
      for (int i = 0; i < CardLines.Length; i++) {
        byte[] line = data.CopyOfRange(i * CardBoardWidget.CELLS_PER_LINE + 1, (i + 1) * CardBoardWidget.CELLS_PER_LINE + 1);
        CardLines[i].Init(this, i, line, listPrices);
      }
    }
    SetBought(bought);
  }

  public void SetBought(bool bought) {
    IsBought = bought;
    // A card that is not bought is deactivated entirely rather than just dimmed.
    this.SetActive(IsBought);
  }

  public void ResetWidget() {
    // Setting 9 keeps a returned card above the hot threshold of 1 in UpdateBoardState until its
    // state is computed again.
    RemainingCells = 9;

    if (BingoScene != null) {
      for (int i = 0; i < CardLines.Length; i++) {
        // Lines are reset only while a bingo scene is current; otherwise only the count changes.
        CardLines[i].ResetLine(listPrices);
      }
    }
  }

  public void UpdatePricesWon(List<BingoWinners> pricesAlreadyWon) {
    for (int i = 0; i < CardLines.Length; i++) {
      CardLines[i].UpdatePricesWon(pricesAlreadyWon, CELLS_PER_LINE);
    }
  }

  private void UpdateTitleBingo() {

    if (BingoScene != null) {
      List<int> remainingCellsPerLine = new List<int>();
      for (int i = 0; i < CardLines.Length; i++) {
        remainingCellsPerLine.Add(CardLines[i].RemainingCells);
      }
      remainingCellsPerLine.Sort();

      // NextPrice as an int is the number of lines needed, with a minimum of 1. Example: per-line
      // counts {3,1,4} sort to {1,3,4}; with 2 lines needed the total is 1+3 = 4. If more lines
      // are needed than the card has, RemainingCells keeps its earlier value.
      int linesToTheWin = Mathf.Max(1, (int)BingoScene.NextPrice);
      if (linesToTheWin <= remainingCellsPerLine.Count) {
        RemainingCells = 0;
        for (int i = 0; i < linesToTheWin; i++) {
          RemainingCells += remainingCellsPerLine[i];
        }
      }
      if (RemainingCells <= 0) {
        labelTitle.text = string.Empty;
      } else {
        // The key follows the number of lines needed: 1 gives Line, 2 gives Double, and 3 or more
        // gives Bingo.
        labelTitle.text = Locales.GetInstance().Get(
          linesToTheWin == 1 ? "CardBoardWidget.Title.Line" :
          linesToTheWin == 2 ? "CardBoardWidget.Title.Double" : "CardBoardWidget.Title.Bingo"
           , RemainingCells);

      }
    }
  }


  private void UpdateTitleTombola() {

    // Starting at Tombolino lets any line with a lower open prize take over; lines tied on that
    // prize keep the smallest remaining count.
    BingoWinners.Type cardBestPrice = BingoWinners.Type.Tombolino;
    RemainingCells = 0;

    // First card with the lowest line price
    for (int i = 0; i < CardLines.Length; i++) {
      if ((int)CardLines[i].GetMinPrice() < (int)cardBestPrice) {
        cardBestPrice = CardLines[i].GetMinPrice();
        RemainingCells = CardLines[i].GetRemainingCellsForPrice(CardBoardWidget.CELLS_PER_LINE);
        // A line that has already reached its lowest open prize reports its next prize and that
        // prize's count instead.
        if (RemainingCells == 0) {
          cardBestPrice = CardLines[i].GetNextPrice();
          RemainingCells = CardLines[i].GetRemainingCellsForNextPrice(CardBoardWidget.CELLS_PER_LINE);
        }
      } else if (CardLines[i].GetMinPrice() == cardBestPrice) { // Lines with the same price
        RemainingCells = Mathf.Min(CardLines[i].GetRemainingCellsForPrice(CardBoardWidget.CELLS_PER_LINE), RemainingCells);
      }
    }

    //  Bingo or higher, count all
    if ((int)cardBestPrice >= 7) {
      RemainingCells = 0;
      for (int i = 0; i < CardLines.Length; i++) {
        RemainingCells += CardLines[i].GetRemainingCellsForPrice(CardBoardWidget.CELLS_PER_LINE);
      }
      if (RemainingCells == 0) {
        for (int i = 0; i < CardLines.Length; i++) {
          RemainingCells += CardLines[i].GetRemainingCellsForNextPrice(CardBoardWidget.CELLS_PER_LINE);
        }
      }
    }

    if (RemainingCells <= 0) {
      labelTitle.text = string.Empty;
    } else {
      // update title label
      labelTitle.text = Locales.GetInstance().Get(
          cardBestPrice == BingoWinners.Type.Duplo ? "CardBoardWidget.Title.Duplo" :
          cardBestPrice == BingoWinners.Type.Terna ? "CardBoardWidget.Title.Terna" :
          cardBestPrice == BingoWinners.Type.Cuarta ? "CardBoardWidget.Title.Cuarta" :
          cardBestPrice == BingoWinners.Type.Quinta ? "CardBoardWidget.Title.Quinta" :
          cardBestPrice == BingoWinners.Type.Tombola ? "CardBoardWidget.Title.Tombola" : "CardBoardWidget.Title.Tombolino", RemainingCells);
    }
  }

  public void UpdateBoardState() {

    if (roomType == BingoGameClient.BingoGameMode.BINGO) {
      UpdateTitleBingo();
    } else {
      UpdateTitleTombola();
    }

    // if admin, adds the card id to the title for debugging
    if (gameClient != null && gameClient.IsPlayerAdmin()) {
      labelTitle.text = string.Format("[{0}] {1}", CardId, labelTitle.text);
    }

    // A card one number away or closer is hot: the animated background replaces the static sprite
    // and the id joins the scene's hot list; otherwise both are undone.
    if (RemainingCells <= 1) {
      ActivateAnimateSprite(true);
      if (BingoScene != null) {
        BingoScene.AddHotCard(CardId);
      }
    } else {
      ActivateAnimateSprite(false);
      if (BingoScene != null) {
        BingoScene.RemoveHotCard(CardId);
      }
    }
  }

  private void ActivateAnimateSprite(bool animate) {
    cardSprite.SetVisible(!animate);
    animatedSprite.SetActive(animate);
  }

  public void OnRequested() {
  }

  public void OnReturned() {
    // Returning to the pool resets the count and the lines, so the card's next use starts from
    // unmarked lines.
    ResetWidget();
  }
}
