using System.Collections.Generic;
using TaldaRio;
using UnityEngine;
using Bingo;
using Bingo.Settings;

/// <summary>
/// Popup de bonus Diario.
/// </summary>
public class PopupBingoDailyBonus : Popup
{
    /// <summary>
    /// Animador de pop up.
    /// </summary>
    public Animator Anim;
    /// <summary>
    /// Label de día actual de caja regalo.
    /// </summary>
    public tk2dTextMesh LabelDay;
    /// <summary>
    /// Widgets de días del bonus diario.
    /// </summary>
    public List<BingoDailyBonusWidget> DayWidgets;
    /// <summary>
    /// Botón de reclamar.
    /// </summary>
    public Button ButtonCollect;

    /// <summary>
    /// Inialización del popup de bonus con sus recompensas del día.
    /// </summary>
    /// <param name="status">Widget del bonus actual con información de los días previos</param>
    /// <param name="callback">Función tras pinchar en recibir detallando éxito o información tras reclamar.</param>
    public void Init(DailyBonusModel status, System.Action<bool, DailyBonusModel> callback)
    {
        // Lo cacheamos de antes para evitar un bug de la caja abierta que vuelve atrás y se vuelva a activar.
        if(status.RecollectionInfo.LastDayRepeated)
        {
            LabelDay.text = status.RecollectionInfo.CollectsConsecutive.ToString();
            Anim.SetInteger("Day", status.RecollectionInfo.CollectsConsecutive);
        }
        else
        {
            LabelDay.text = status.RecollectionInfo.RecollectionDay.ToString();
            Anim.SetInteger("Day", status.RecollectionInfo.RecollectionDay);
        }
        for (int i = 0; i < status.LoginBenefits.Count; i++)
        {
            // Benefits beyond the number of widgets are skipped.
            if(i < DayWidgets.Count)
            {
                DayWidgets[i].Init(status.LoginBenefits[i]);
            }
        }
        ButtonCollect.OnTouched = delegate (Button _)
        {
            // Feedback mientras se realiza la petición.
            ButtonCollect.Disable();
            DailyBonusManager.Instance.PostDailyBonusCollect(delegate (DailyBonusModel result)
            {
                callback(true, result);
                Close();
            }, delegate (string error)
            {
                callback(false, null);
            });
        };
    }

    public override void Close()
    {
        if (!BingoUserSettings.ExtraBonusTutorialShown)
        {
            // The extra bonus tutorial opens on close only if it has not been shown yet and its
            // lobby button is enabled. This expects that button to exist under its clone name.
            var button = GetButton("BingoExtraBonusButton(Clone)");
            if (!button.Disabled)
            {
                var tut = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.GetComponent<BingoTutorialUtils>();
                tut.OpenLobbyExtraFeaturesTutorial(new[] {"BingoExtraBonusButton(Clone)"}, 1);
            }
        }
        base.Close();
    }
}
