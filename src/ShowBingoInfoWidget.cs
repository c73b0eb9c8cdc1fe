/*
 * Dims the prize and pot display while super bingo is active and restores their colors when it
 * ends, driven by state events from the linked prize widget. The display starts dimmed, and only a
 * change of state repaints it.
 */
using TaldaRio;
using UnityEngine;

public class ShowBingoInfoWidget : Node
{
	public SuperBingoPrizeWidget superBingoWidget;

	public GameObject DisabledLayer;

	[Header("Colors")]
	public Color DisabledColor;

	public Color PrizeEnabledColor;

	public Color PotEnabledColor;

	[Header("Labels to color")]
	public tk2dTextMesh PrizeLabel;

	public tk2dTextMesh PotLabel;

	private bool lastSuperBingoState;

	protected override void OnStart()
	{
		base.OnStart();
		if (superBingoWidget != null)
		{
			// Removing the handler first keeps a repeated start from registering it twice.
			superBingoWidget.OnActiveStateUpdate -= UpdatePrizeState;
			superBingoWidget.OnActiveStateUpdate += UpdatePrizeState;
		}
		DisablePrize();
		// This matches the dimmed look set above, so the first inactive report enables the prize.
		lastSuperBingoState = true;
	}

	private void UpdatePrizeState(bool isSuperBingoActive)
	{
		if (lastSuperBingoState != isSuperBingoActive)
		{
			if (isSuperBingoActive)
			{
				DisablePrize();
			}
			else
			{
				EnablePrize();
			}
			lastSuperBingoState = isSuperBingoActive;
		}
	}

	private void EnablePrize()
	{
		DisabledLayer.SetActive(false);
		PrizeLabel.color = PrizeEnabledColor;
		PotLabel.color = PotEnabledColor;
	}

	private void DisablePrize()
	{
		DisabledLayer.SetActive(true);
		PrizeLabel.color = DisabledColor;
		PotLabel.color = DisabledColor;
	}
}
