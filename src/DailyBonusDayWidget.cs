using UnityEngine;
using System;
using TaldaRio;
using TaldaRio.Extensions;

public class DailyBonusDayWidget : Node
{
  public ShaderPreset UnselectedPreset;

  public ShaderPreset CollectedDayPreset;

  /// <summary>
  /// typeDay sets the day's state: at most 0 means collected, 0 is today, 1 is tomorrow, and
  /// negative values show only the check mark. For example, typeDay -1 with num 3 shows "day 3",
  /// hides the reward and amount, keeps RewardCheck, greys the box and hides LabelToday.
  /// </summary>
  public void updateInfo(int typeDay, int value, string priceType, int num, int value2, bool is5DayRepeatedActivated)
  {
    tk2dTextMesh label = GetChildLabel("LabelDayTitle");

    // Only day 5 can read as "from day 5", when the repeating fifth-day bonus is on.
    if (num == 5)
    {
      label.text = is5DayRepeatedActivated ?
        string.Format(Locales.Instance.Get("PopupDailyBonus.FromDay"), num) :
        string.Format("{0} {1}", Locales.Instance.Get("PopupDailyBonus.day"), num);
    }
    else
    {
      label.text = string.Format("{0} {1}", Locales.Instance.Get("PopupDailyBonus.day"), num);
    }

    if (typeDay <= 0)
    {
      label.GetOrAddComponent<CustomShader>().SetPreset(CollectedDayPreset);
    }

    tk2dSprite sprite;

    sprite = GetChildSprite("Reward");
    if ("lobby.coins".Equals(priceType))
      sprite.Map(s => s.SetSprite("coinsDay" + num));
    else if ("lobby.credits".Equals(priceType))
      sprite.Map(s => s.SetSprite("myCreditsIcon"));
    else
      sprite.Map(s => s.SetSprite("chestIcon"));
    
    tk2dTextMesh amountLabel;

    amountLabel = GetChildLabel("LabelAmount");
    if (value == 0)
    {
      amountLabel.Map(l => l.gameObject.SetActive(false));
    }
    if (value != 0)
    {
      amountLabel.Map(l => l.text = value.ToStringLocale());
    }
    // With no extra credits, the extra-credit sprite is hidden and its label is left unchanged.
    if (value2 != 0)
    {
      GetChildLabel("LabelExtraCredits").Map(l => l.text = string.Format("+{0}", value2));
    }
    else{
      GetChildGameObject("ExtraCreditSprite").Map(o => o.SetActive(false));
    }

    if (typeDay >= 0)
    {
      GetChildSprite("RewardCheck").Map(s => s.gameObject.SetActive(false));
    }
    else
    {
      sprite.Map(s => s.gameObject.SetActive(false));
      amountLabel.Map(l => l.gameObject.SetActive(false));
    }

    tk2dSprite arrow = GetChildSprite("Arrow");
    arrow.Map(s => s.gameObject.SetActive(false));

    if (typeDay == 0)
    {
      tk2dTextMesh labelToday = GetChildLabel("LabelToday");
      labelToday.Map(l => l.text = Locales.Instance.Get("PopupDailyBonus.today"));

      arrow.Map(s => s.gameObject.SetActive(true));
    }
    else if (typeDay == 1)
    {
      tk2dTextMesh labelToday = GetChildLabel("LabelToday");
      labelToday.Map(l => l.text = Locales.Instance.Get("PopupDailyBonus.tomorrow"));

      UnselectDay();
    }
    else
    {
      UnselectDay();
      tk2dTextMesh labelToday = GetChildLabel("LabelToday");
      labelToday.Map(l => l.gameObject.SetActive(false));
    }
  }

  /// <summary>
  /// Swaps this widget's own background sprite and applies UnselectedPreset to the amount label.
  /// </summary>
  void UnselectDay()
  {
    tk2dSprite bgText = GetComponent<tk2dSprite>();
    tk2dTextMesh label = GetChildLabel("LabelAmount");

    bgText.Map(s => s.SetSprite("boxDayUnselected"));
    label.GetComponent<CustomShader>().Map(cs => cs.SetPreset(UnselectedPreset));
  }
}
