/*
 * Shows one end-of-tournament gift, hidden until ShowItem activates it; Collect posts the gift id
 * and plays the "Exit" trigger, and GiftCollectedEvent notifies the parent popup.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class WidgetBingoEndTournament : Node
{
	[SerializeField]
	private Animator animator;

	[SerializeField]
	private tk2dSprite itemSprite;

	[SerializeField]
	private tk2dTextMesh itemDescription;

	[SerializeField]
	private Button buttonCollect;

	private PopupBingoEndTournament parentReference;

	public void Init(GiftModel gift, PopupBingoEndTournament parent)
	{
		parentReference = parent;
		// A nonzero Description selects the credit sprite and label; zero selects coins.
		itemSprite.SetSprite((gift.Description != 0) ? "IconBenefit_Credit_0" : "IconBenefit_Coin_1");
		itemDescription.text = $"{gift.Value.ToStringLocale()} {((gift.Description != 0) ? "Credits" : "Coins")}";
		buttonCollect.OnTouched = delegate
		{
			GiftApiRequests.PostCollectGift(gift.Id, delegate
			{
				animator.SetTrigger("Exit");
			}, delegate(string onError)
			{
				PSLog.E(CommonLogCategories.HTTP).Invoke($"Error posting gift: {onError}");
				// An error still plays the exit animation, so the reward flow moves on.
				animator.SetTrigger("Exit");
			});
		};
		base.gameObject.SetActive(false);
	}

	public void GiftCollectedEvent()
	{
		parentReference.OnBenefitCollected();
	}

	public void ShowItem()
	{
		base.gameObject.SetActive(true);
	}
}
