/*
 * Draws one paytable row with an alternating background colour, the score as a localised "+N", and
 * a label taken from the locale table.
 */
using System;
using UnityEngine;
using TaldaRio;
using Object = System.Object;
using TaldaRio.Extensions;

public class BingoTournamentPaytableWidget : Node
{
	[SerializeField] private tk2dTextMesh labelName;
	[SerializeField] private tk2dTextMesh labelScore;
	[SerializeField] private tk2dSprite backgroundSprite;
	[SerializeField] private tk2dSprite iconSprite;

	public Color Color1;
	public Color Color2;

	private const string LOCALE_KEY = "bingo.tournament.paytable.";
	private const string LOCALE_KEY_WEEKLY = "PopupBingoTournamentPaytable.WeeklyPosition";

	public void Init(string name, long score, int widgetPos, bool isWeeklyPoints = false)
	{
		// Even positions use Color1 and odd ones use Color2. A negative odd index gives -1 here,
		// so it also lands on Color2.
		backgroundSprite.color = (widgetPos % 2 == 0 ? Color1 : Color2);
		labelScore.text = string.Format("+{0}", score.ToStringLocale());
		// Weekly rows use the crown icon and format the weekly template with name. Other rows look
		// up LOCALE_KEY plus name as one key.
		if (isWeeklyPoints) {
			iconSprite.SetSprite("CrownIcon");
			labelName.text = Locales.Instance.Get(LOCALE_KEY_WEEKLY).Fmt(name);
		} else {
			labelName.text = Locales.Instance.Get(string.Format("{0}{1}", LOCALE_KEY, name));
		}
	}
}
