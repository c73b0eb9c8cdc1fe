/*
 * Builds one promo reward entry from one of three sources: a Benefit, a BenefitWrapper or a
 * GiftModel. Each Init overload picks a label and either a local currency icon or a remote item
 * graphic. DoInit then applies them and leaves the widget inactive until ShowItem. The collect
 * button fires the animator's "Exit" trigger, and GiftCollectedEvent reports collection to the
 * parent popup given at init.
 */
using System;
using TaldaRio;
using TaldaRio.REST.Minigames;
using TaldaRio.UI;
using UnityEngine;

public class WidgetPromo : Node
{
	public tk2dSprite Sprite;

	public RemoteSprite RemoteSprite;

	public Button ButtonCollect;

	public Animator WidgetAC;

	public tk2dTextMesh LabelDescription;

	private PopupPromo _parentReference;

	public bool ReadyToShow
	{
		get;
		private set;
	}

	public void Init(Benefit benefit, PopupPromo parent)
	{
		// The raw "tr" string becomes the label as-is; this overload does no locale lookup.
		string translationKey = benefit.GetString("tr", string.Empty);
		string spriteName;
		bool isRemoteSprite;
		if (benefit.IsItem())
		{
			spriteName = benefit.ItemValue.StoreGraphic;
			isRemoteSprite = true;
			Sprite.gameObject.SetActive(false);
			RemoteSprite.gameObject.SetActive(true);
			RemoteSprite.SetSprite(benefit.ItemValue.StoreGraphic);
		}
		else
		{
			Sprite.gameObject.SetActive(true);
			RemoteSprite.gameObject.SetActive(false);
			// Coins use IconBenefit_Coin_1, credits use IconBenefit_Credit_0, and any other
			// non-item benefit falls back to the experience icon.
			spriteName = ((!benefit.IsCoins()) ? ((!benefit.IsCredits()) ? "IconBenefit_Exp_0" : "IconBenefit_Credit_0") : "IconBenefit_Coin_1");
			isRemoteSprite = false;
		}
		DoInit(translationKey, spriteName, isRemoteSprite, parent);
	}

	public void Init(BenefitWrapper benefit, PopupPromo parent)
	{
		string label;
		string spriteName;
		bool isRemoteSprite;
		if (benefit.Type.Equals(BenefitWrapper.BenefitValueType.Item))
		{
			label = benefit.Item.Translated.ShortDescription;
			spriteName = benefit.Item.StoreGraphicApiRest.Path;
			isRemoteSprite = true;
		}
		else
		{
			string text = string.Empty;
			switch (benefit.BenefitType)
			{
			case BenefitWrapper.BenefitTypes.COINS:
				// The locale key is the game name plus ".coins". With a value of 500 and a
				// looked-up text of "coins", the label reads "500 coins".
				text = Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("{0}.coins", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName));
				label = $"{benefit.Value} {text}";
				spriteName = "IconBenefit_Coin_1";
				break;
			case BenefitWrapper.BenefitTypes.CREDITS:
				text = Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("{0}.credits", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName));
				label = $"{benefit.Value} {text}";
				spriteName = "IconBenefit_Credit_0";
				break;
			case BenefitWrapper.BenefitTypes.POINTS:
				text = Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("{0}.points", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName));
				label = $"{benefit.Value} {text}";
				spriteName = "IconBenefit_Exp_0";
				break;
			default:
				// Unknown benefit types still render, showing a diagnostic label with the
				// experience icon.
				label = $"Unexpected type of benefit {benefit.BenefitType}";
				spriteName = "IconBenefit_Exp_0";
				break;
			}
			isRemoteSprite = false;
		}
		DoInit(label, spriteName, isRemoteSprite, parent);
	}

	public void Init(string message, GiftModel gift, PopupPromo parent)
	{
		string label = string.Empty;
		string spriteName = string.Empty;
		bool isRemoteSprite = false;
		// Direct gift descriptions are checked before the nested Benefit. The Benefit is matched
		// by its description strings, then by whether it has an item. If nothing matches, the
		// initial empty label and sprite name are passed on unchanged.
		if (gift.Description == GiftModel.DescriptionEnum.Credits)
		{
			GetLocaleCredit(out label, out spriteName, gift.Value);
			isRemoteSprite = false;
		}
		else if (gift.Description == GiftModel.DescriptionEnum.Coins)
		{
			GetLocaleCoin(out label, out spriteName, gift.Value);
			isRemoteSprite = false;
		}
		else if (gift.Description == GiftModel.DescriptionEnum.Item)
		{
			spriteName = gift.Item.StoreGraphicApiRest.Path;
			label = $"x {gift.Aggregation}";
			isRemoteSprite = true;
		}
		else if (gift.Benefit != null)
		{
			if (gift.Benefit.Description == "lobby.credits")
			{
				GetLocaleCredit(out label, out spriteName, gift.Benefit.Value);
				isRemoteSprite = false;
			}
			else if (gift.Benefit.Description == "lobby.coins")
			{
				GetLocaleCoin(out label, out spriteName, gift.Benefit.Value);
				isRemoteSprite = false;
			}
			else if (gift.Benefit.Item != null)
			{
				spriteName = gift.Benefit.Item.StoreGraphicApiRest.Path;
				// The item count multiplies benefit amount by gift aggregation: an amount of 3
				// with an aggregation of 2 shows "x 6".
				label = string.Format("x {0}", gift.Benefit.Amount * gift.Aggregation);
				isRemoteSprite = true;
			}
		}
		DoInit(label, spriteName, isRemoteSprite, parent);
	}

	private void GetLocaleCoin(out string label, out string spriteName, int value)
	{
		string currencyName = Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("{0}.coins", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName));
		label = $"{value} {currencyName}";
		spriteName = "IconBenefit_Coin_1";
	}

	private void GetLocaleCredit(out string label, out string spriteName, int value)
	{
		string currencyName = Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("{0}.credits", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName));
		label = $"{value} {currencyName}";
		spriteName = "IconBenefit_Credit_0";
	}

	private void DoInit(string label, string spriteName, bool isRemoteSprite, PopupPromo parent)
	{
		LabelDescription.text = label;
		_parentReference = parent;
		if (isRemoteSprite)
		{
			RemoteSprite.SetSprite(spriteName);
		}
		else
		{
			Sprite.SetSpriteCurrency(spriteName);
		}
		Sprite.gameObject.SetActive(!isRemoteSprite);
		RemoteSprite.gameObject.SetActive(isRemoteSprite);
		// Plain assignment replaces any earlier handler, so re-initializing the widget doesn't
		// stack exit triggers.
		ButtonCollect.OnTouched = delegate
		{
			WidgetAC.SetTrigger("Exit");
		};
		// The widget starts hidden after every init. ShowItem is what reveals it.
		base.gameObject.SetActive(false);
	}

	public void GiftCollectedEvent()
	{
		// _parentReference is set only in DoInit, so one of the Init overloads must run before
		// this is called.
		_parentReference.OnBenefitCollected.Invoke();
	}

	public void ShowItem()
	{
		base.gameObject.SetActive(true);
	}
}
