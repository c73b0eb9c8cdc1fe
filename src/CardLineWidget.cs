/*
 * One row of a card. It maps its number bytes onto nine column cells, registers each cell in the
 * scene's number-to-cell lookup, and counts the unmarked numbers. It also keeps the ordered list
 * of prizes still open for the line. CardBoardWidget calls Init with a slice of the card data, and
 * UpdateRemainingCells runs after every mark. UpdatePricesWon trims listPrices as prizes are won,
 * and the GetRemaining methods turn RemainingCells into counts for the first or second open prize.
 */
using UnityEngine;
using System.Collections.Generic;
using TaldaRio.Scripts.Popups;
using TaldaRio;

public class CardLineWidget : MonoBehaviour {

  // constants
  public const int TOTAL_CELLS_PER_LINE = 9;

  // class members
  public CardBoardWidget CardBoard { get; private set; }
  public int CellId { get; private set; }
  public int RemainingCells { get; private set; }
  private bool lineCompleted = false;
  public tk2dSpriteAnimator animationLineCompleted;
  public CardCellWidget[] Cells = new CardCellWidget[TOTAL_CELLS_PER_LINE];
  private List<BingoWinners.Type> listPrices = new List<BingoWinners.Type>();

  public void Init(CardBoardWidget cardBoard, int cellId, byte[] data, List<BingoWinners.Type> listPrices) {
    this.CardBoard = cardBoard;
    // The prize list is copied, so removals here do not affect the card's list or the other lines.
    this.listPrices = new List<BingoWinners.Type>(listPrices);

    RemainingCells = 0;
    CellId = cellId;

    // cells
    for (int i = 0; i < TOTAL_CELLS_PER_LINE; i++) {
      int cellNum = i + cellId * TOTAL_CELLS_PER_LINE;
      Cells[i] = CardBoard.CellPool[cellNum] as CardCellWidget;
      Cells[i].Init(this, cellNum, cellId);
    }

    for (int i = 0; i < data.Length; i++) {
      byte n = data[i];
      // The tens digit picks the column: 7 goes to column 0, 45 to column 4, 89 to column 8; 90
      // would give 9, so it is clamped to column 8.
      int j = n / 10;
      if (n == 90) { // last position (10 + 10 + ... + 9 = 99)
        j = 8;
      }
      Cells[j].Value = n;

      // Every cell holding a number is listed under that number, so the scene can find all cells
      // for it; BingoScene must be non-null here.
      if (!CardBoardWidget.BingoScene.CardContainerLUT.ContainsKey(n)) {
        CardBoardWidget.BingoScene.CardContainerLUT.Add(n, new List<CardCellWidget>());
      }
      CardBoardWidget.BingoScene.CardContainerLUT[n].Add(Cells[j]);
    }

    if (animationLineCompleted != null) {
      animationLineCompleted.gameObject.SetActive(false);
    }

    UpdateRemainingCells();
  }

  public void ResetLine(List<BingoWinners.Type> listPrices) {
    if (CardBoard != null) {
      for (int i = 0; i < Cells.Length; i++) {
        Cells[i].ResetCell();
      }
      UpdateRemainingCells();
    }

    this.listPrices = new List<BingoWinners.Type>();
    if (listPrices != null && listPrices.Count > 0) {
      this.listPrices.AddRange(listPrices);
    }
    lineCompleted = false;
    if (animationLineCompleted != null) {
      animationLineCompleted.gameObject.SetActive(false);
      animationLineCompleted.Stop();
    }
  }

  public void UpdateRemainingCells() {
    if (CardBoard != null) {
      RemainingCells = 0;
      for (int i = 0; i < Cells.Length; i++) {
        CardCellWidget delCell = Cells[i] as CardCellWidget;
        // Empty slots (Value 0) never count as remaining.
        if (!delCell.IsMarked && delCell.Value != 0) {
          RemainingCells++;
        }
      }
    }

    // The completion animation plays once; lineCompleted stays set until ResetLine, even if a cell
    // is unmarked later.
    if(!lineCompleted && RemainingCells == 0) {
      if(animationLineCompleted != null) {
        animationLineCompleted.gameObject.SetActive(true);
        animationLineCompleted.Stop();
        animationLineCompleted.Play();
      }
      lineCompleted = true;
    }
  }

  public void UpdatePricesWon(List<BingoWinners> pricesAlreadyWon, int cellsPerLine) {
    for (int j = 0; j < pricesAlreadyWon.Count; ++j) {
      for (int k = 0; k < listPrices.Count; ++k) {
        if (listPrices[k] == pricesAlreadyWon[j].PriceType) {
          // Only prizes below Tombolino go through UpdateLinePriced; every matched prize is then
          // removed from this line's list, one entry per winner.
          if (pricesAlreadyWon[j].PriceType < BingoWinners.Type.Tombolino) {
            UpdateLinePriced(pricesAlreadyWon[j].PriceType, cellsPerLine);
          }
          listPrices.Remove(listPrices[k]);
          break;
        }
      }
    }
  }

  private void UpdateLinePriced(BingoWinners.Type price, int cellsPerLine) {
    // When RemainingCells equals cellsPerLine - price + 1, the entry after this prize is removed
    // as well.
    if (RemainingCells == cellsPerLine - (int)price + 1) {
      for (int i = 0; i < listPrices.Count; ++i) {
        if (listPrices[i] == price) {
          listPrices.RemoveAt(i + 1);
          break;
        }
      }
    }
  }

  public int GetRemainingCellsForPrice(int cellsPerLine) {
    int minPrice = (int)GetMinPrice();
    if (minPrice < (int)BingoWinners.Type.Tombola) {
      // Subtracts cellsPerLine - price + 1 from the remaining count; e.g. 4 remaining, 5 cells per
      // line and a prize value of 3 give 4 - 3 = 1.
      return RemainingCells - (cellsPerLine - minPrice + 1);
    }
    return RemainingCells;
  }
  public int GetRemainingCellsForNextPrice(int cellsPerLine) {
    int minPrice = (int)GetNextPrice();
    if (minPrice < (int)BingoWinners.Type.Tombola) {
      return RemainingCells - (cellsPerLine - minPrice + 1);
    }
    return RemainingCells;
  }
  public BingoWinners.Type GetMinPrice() {
    // An empty list reports Duplo; GetNextPrice falls back to the first prize when fewer than two
    // remain.
    return listPrices.Count > 0 ? listPrices[0] : BingoWinners.Type.Duplo;
  }
  public BingoWinners.Type GetNextPrice() {
    return listPrices.Count >= 2 ? listPrices[1] : GetMinPrice();
  }

  private void OnEnable() {
    // Hides the completion animation whenever the line is enabled again.
    if (animationLineCompleted != null) {
      animationLineCompleted.gameObject.SetActive(false);
    }
  }
}
