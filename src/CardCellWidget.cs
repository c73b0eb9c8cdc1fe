/*
 * One number cell on a card line. It holds its number, a marked flag and an optional prize for
 * competitive rooms, and it redraws its sprite and label whenever any of these change.
 * CardLineWidget calls Init and then sets Value. Mark updates the line's remaining count and
 * returns the sound to play. Marking plays a particle borrowed from a pool on the BingoGameScene,
 * and the particle is returned after 3 seconds.
 */
using UnityEngine;
using TaldaRio.Scripts.Popups;
using TaldaRio;
using TaldaRio.Extensions;
using Bingo.SFX;
using System.Collections;

public class CardCellWidget : MonoBehaviour {

  // class members
  public CardLineWidget Line { get; private set; }
  public tk2dSprite SpriteCell { get; private set; }
  public tk2dTextMesh LabelCell { get; private set; }
  private byte cellValue = 0;
  public bool IsMarked { get; private set; }
  public int CellNum { get; private set; }
  public int CellId { get; private set; }
  /// <summary>
  /// Setting Value redraws the cell; 0 stands for an empty slot in the line.
  /// </summary>
  public byte Value { get => cellValue;
    set {
      cellValue = (byte)Mathf.Max(0, value);
      UpdateCell();
    }
  }

  BingoGameScene parentScene;

  // prizes
  private Benefit.BenefitDesc cellGift = Benefit.BenefitDesc.Unkown;
  public Benefit.BenefitDesc CellGift { 
    get => cellGift; 
    set {
      cellGift = value;
      UpdateCell();
    }
  }

  public void Init(CardLineWidget line, int cellNum, int cellId) {
    Line = line;
    IsMarked = false;
    Value = 0;
    CellNum = cellNum;
    CellId = cellId;

    SpriteCell = gameObject.GetComponent<tk2dSprite>();
    LabelCell = gameObject.transform.GetChild(0).GetComponent<tk2dTextMesh>();
    // parentScene is found by walking up the hierarchy and supplies the competitive flag and the
    // particle pool.
    parentScene = GetComponentInParent<BingoGameScene>();

    UpdateCell();
  }

  void ChangeSprite(string spriteName) {
    SpriteCell.SetSprite(spriteName);
  }

  void UpdateCell(bool playParticle = true) {
    // Init sets Value before it fetches the components, so that early redraw returns here; the
    // final UpdateCell in Init does the real draw.
    if (LabelCell == null || SpriteCell == null) {
      return;
    }

    // An empty slot shows a gray box with its label hidden.
    if (Value == 0) {
      ChangeSprite("box-gray");
      LabelCell.SetActive(false);
    } else {
      LabelCell.text = Value + string.Empty;
      LabelCell.SetActive(true);

      if (!IsMarked) {
        LabelCell.color = Line.CardBoard.UnmarkedLabel;
        // if its a competitive tournament...
        if (parentScene.isCompetitive) {
          // In competitive rooms an unmarked cell whose gift is lobby coins, credits or points
          // shows a chest sprite with a white label.
          switch (CellGift) {
            // if that number has a prize in it...
            case Benefit.BenefitDesc.LobbyCoins:
            case Benefit.BenefitDesc.LobbyCredits:
            case Benefit.BenefitDesc.LobbyPoints:
              ChangeSprite("Cofre0001");
              LabelCell.color = Color.white;
              break;
            default:
              ChangeSprite("box-blue");
              break;
          }
        } else {         
          ChangeSprite("box-blue");
        }
      } else {
        // The burst plays only for cells active in the hierarchy; OnEnable passes false, so
        // re-enabling a marked cell redraws it without a burst.
        if(gameObject.activeInHierarchy) {
          if (playParticle) {
            PlayParticle();
          }
        }
        ChangeSprite("box-red");
        LabelCell.color = Line.CardBoard.MarkedLabel;
      }
    }
  }
  void PlayParticle() {
    GameObject particle = GetPooledParticle();
    particle.transform.parent = transform;
    particle.transform.localScale = Vector3.one;
    particle.transform.localPosition = Vector3.zero;

    particle.SetActive(true);
    var parSystem = particle.GetComponent<ParticleSystem>();
    parSystem.Stop();
    parSystem.Play();

    // The coroutine runs on the GameController, so deactivating this cell does not cut off the
    // particle's return.
    PersistentSingleton<GameController>.Instance.StartCoroutine(ReturnPooledParticle(particle, 3));
  }

  IEnumerator ReturnPooledParticle(GameObject particle, float time) {
    yield return new WaitForSeconds(time);
    if (particle != null) {
      // The particle is reparented to the scene before it is deactivated, so it leaves the cell's
      // hierarchy and counts as free in the pool.
      particle.transform.parent = parentScene.transform;
      particle.SetActive(false);
    }
  }

  GameObject GetPooledParticle() {
    foreach (var cellPSGO in parentScene.cellParticlesPool) {
      // Reuses the first valid inactive particle; otherwise it creates one inactive and adds it to
      // the pool, so the pool only grows.
      if (cellPSGO.IsValid() && !cellPSGO.IsActive()) {
        return cellPSGO;
      }
    }
    var newCellParticles = GameObject.Instantiate<GameObject>(parentScene.cellParticlesPrefab, Vector3.zero, Quaternion.identity);
    newCellParticles.SetActive(false);
    parentScene.cellParticlesPool.Add(newCellParticles);
    return newCellParticles;
  }

  public void ResetCell() {
    // Clears the gift and the mark but keeps Value, so the number stays on the card.
    cellGift = Benefit.BenefitDesc.Unkown;
    IsMarked = false;
    UpdateCell();
  }

  public BingoSFX.CellAudioSFX Mark(bool marked = true) {
    BingoSFX.CellAudioSFX sound = BingoSFX.CellAudioSFX.None;
    // PopCard is returned only when an unmarked cell becomes marked; marking again or unmarking
    // gives None.
    if (!IsMarked &&
      marked == true) {
      sound = BingoSFX.CellAudioSFX.PopCard;
    }

    IsMarked = marked;
    Line.UpdateRemainingCells();
    UpdateCell();

    // When the line has no remaining cells, Line wins over PopCard, because GetFeedbackSound
    // prefers Line, and otherwise its first argument whenever it is not None.
    BingoSFX.CellAudioSFX soundToPlay = Line.RemainingCells != 0 ? BingoSFX.CellAudioSFX.None : BingoSFX.CellAudioSFX.Line;
    return GetFeedbackSound(soundToPlay, sound);
  }

  public static BingoSFX.CellAudioSFX GetFeedbackSound(BingoSFX.CellAudioSFX soundToPlay, BingoSFX.CellAudioSFX sound) {
    if (soundToPlay == BingoSFX.CellAudioSFX.None) {
      return sound;
    }
    if (sound == BingoSFX.CellAudioSFX.None) {
      return soundToPlay;
    }
    return sound == BingoSFX.CellAudioSFX.Line ? sound : soundToPlay;
  }

  private void OnEnable() {
    UpdateCell(false);
  }  
}
