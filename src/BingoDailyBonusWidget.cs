/*
 * Sets up one daily bonus day: all four state labels show the first benefit's coin value,
 * formatted for the locale, and GiftGroup children are hidden when the day has fewer than two
 * benefits.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using Ext = TaldaRio.Extensions.ClassExt;

public class BingoDailyBonusWidget : Node
{
	// Properties

	public tk2dTextMesh LabelCollected;
	public tk2dTextMesh LabelToday;
	public tk2dTextMesh LabelTomorrow;
	public tk2dTextMesh LabelDisabled;

	// Public Methods

	public void Init(DailyBonusDayModel dayModel)
	{
		// The first benefit is taken as the coin amount, so Benefits must not be empty.
		var coins = dayModel.Benefits[0].Value.ToStringLocale();

		// Hide gift groups when the day only gives coins

		if (dayModel.Benefits.Count < 2)
		{
			var giftGroups = GetAllChildrenWidgetRecursive<Transform>(gameObject, "GiftGroup");

			for (int i = 0; i < giftGroups.Count; i++)
				giftGroups[i].gameObject.SetActive(false);
		}

		// Assign coins values

		LabelCollected.Map(l => { l.text = coins; });
		LabelToday.Map(l => { l.text = coins; });
		LabelTomorrow.Map(l => { l.text = coins; });
		LabelDisabled.Map(l => { l.text = coins; });
	}
}
