/*
 * Builds a special-offer sticker from the "specialOffer" section of the button's JSON hash.
 * Sticker, title, currency and price settings are read into nested config classes, the labels are
 * placed and coloured, and a currency pack is requested by UID. The sticker starts at scale zero
 * and grows to its configured scale only when the pack arrives with a payment UID, a benefit and a
 * non-empty formatted price. A touch logs a press, then either knocks a decision point or starts a
 * purchase; completed purchases are also reported.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TaldaRio;
using TaldaRio.Model;
using TaldaRio.Model.Store;
using TaldaRio.UI;
using TaldaRio.Extensions;
using TaldaRio.Analytics;

namespace Bingo
{
	public class BingoSpecialOfferButton 
		: BingoLobbyButton
	{
		public tk2dTextMesh CoinsLabel;
		public tk2dTextMesh PriceLabel;
		public tk2dTextMesh TitleLabel;
		public tk2dTextMesh TitleShadow;
		public tk2dTextMesh CoinsShadow;
		public tk2dTextMesh PriceShadow;

		/// <summary>
		/// Stays null until OnReceivedCurrencyPack accepts a pack.
		/// </summary>
		private PlatformPayments.GenericProduct product;

		private StickerConfig config;
		private TitleConfig titleConfig;
		private CurrencyConfig currencyConfig;
		private PriceConfig priceConfig;

		public enum EventType
		{
			Show, Hide, Press, Buy
		}


		public override void Init(ButtonComponent buttonComponent)
		{
			base.Init (buttonComponent);

			// Missing sections fall back to empty hashtables, so every CreateOrNull call receives
			// a table rather than null.
			Hashtable aux = buttonComponent.JsonHash.GetHash("specialOffer", new Hashtable());
			config = Hashable.CreateOrNull<StickerConfig>(aux);
			titleConfig = Hashable.CreateOrNull<TitleConfig>(aux.GetHash("title", new Hashtable()));
			currencyConfig = Hashable.CreateOrNull<CurrencyConfig>(aux.GetHash("currency", new Hashtable()));
			priceConfig = Hashable.CreateOrNull<PriceConfig>(aux.GetHash("price", new Hashtable()));

			PacksManager.Instance.RequestPackByUId(config.packToRequest, (List<CurrencyPack> pack) => OnReceivedCurrencyPack(pack), null);

			gameObject.transform.localPosition = new Vector3(config.posx, config.posy, 0);

			ConfigureTitle();
			ConfigureCurrency();
			ConfigurePrice();

			// Zero scale keeps the sticker invisible until the scale-up action in
			// OnReceivedCurrencyPack runs.
			gameObject.transform.localScale = Vector3.zero;

			OnTouched += delegate {
				SendAnalyticsEvent(EventType.Press);

				if (StringUtils.IsValid(config.decisionPoint))
				{
					// Empty names give NONE; other strings go through Utils.EnumFromStringSafe.
					CampaignManager.DecisionPoint decisionPoint = GetEnumFromStr<CampaignManager.DecisionPoint>(config.decisionPoint, CampaignManager.DecisionPoint.NONE);
					CampaignManager.KnockDecisionPoint(decisionPoint);
				}
				else
				{
					PlatformPayments.Instance.BeginPurchase(product, PaymentZone.SUPER_OFFER, OnPurchaseCompleted);
				}
			};
		}

		private void ConfigureTitle()
		{
			Color color;
			// An unparsable colour string leaves the label's current colour unchanged.
			if (ColorUtility.TryParseHtmlString(titleConfig.color, out color))
				TitleLabel.color = color;

			TitleLabel.scale = Vector3.one * titleConfig.scale;
			// The shadow copies the label's scale so both render the same size; its local position
			// comes from the offset fields.
			TitleShadow.scale = TitleLabel.scale;

			if (ColorUtility.TryParseHtmlString(titleConfig.shadowColor, out color))
				TitleShadow.color = color;

			TitleLabel.transform.localPosition = new Vector3(titleConfig.posx, titleConfig.posy, 0);
			TitleShadow.transform.localPosition = new Vector3(titleConfig.shadowoffsetx, titleConfig.shadowoffsety, 0);
		}

		private void ConfigureCurrency()
		{
			Color color;
			if (ColorUtility.TryParseHtmlString(currencyConfig.color, out color))
				CoinsLabel.color = color;

			CoinsLabel.scale = Vector3.one * currencyConfig.scale;
			CoinsShadow.scale = CoinsLabel.scale;

			if (ColorUtility.TryParseHtmlString(currencyConfig.shadowColor, out color))
				CoinsShadow.color = color;

			CoinsLabel.transform.localPosition = new Vector3(currencyConfig.posx, currencyConfig.posy, 0);
			CoinsShadow.transform.localPosition = new Vector3(currencyConfig.shadowoffsetx, currencyConfig.shadowoffsety, 0);

			// onlyPrice hides the coin count.
			CoinsLabel.SetActive(!config.onlyPrice);
		}

		private void ConfigurePrice()
		{
			Color color;
			if (ColorUtility.TryParseHtmlString(priceConfig.color, out color))
				PriceLabel.color = color;

			PriceLabel.scale = Vector3.one * priceConfig.scale;
			PriceShadow.scale = PriceLabel.scale;

			if (ColorUtility.TryParseHtmlString(priceConfig.shadowColor, out color))
				PriceShadow.color = color;

			PriceLabel.transform.localPosition = new Vector3(priceConfig.posx, priceConfig.posy, 0);
			PriceShadow.transform.localPosition = new Vector3(priceConfig.shadowoffsetx, priceConfig.shadowoffsety, 0);

			// onlyCurrency hides the price; with both flags set, neither label shows.
			PriceLabel.SetActive(!config.onlyCurrency);
		}

		private void OnReceivedCurrencyPack(List<CurrencyPack> pack)
		{
			// Any missing part (no pack, an invalid payment UID or no benefits) leaves the sticker
			// at scale zero and the product unset.
			if (pack == null || pack.Count < 1 || StringUtils.IsNotValid(pack[0].PaymentUID) || pack[0].FilterBenefits.Count < 1)
				return;

			product = new PlatformPayments.GenericProduct(pack[0].PaymentUID);

			// The coin text is the first pack's first benefit value.
			CoinsLabel.text = pack[0].FilterBenefits[0].BenefitSummary.IntVal.ToStringLocale();
			PriceLabel.text = pack[0].FormatPrice;

			// The shadows mirror the final texts; the title keeps whatever text the label already
			// held.
			TitleShadow.text = TitleLabel.text;
			CoinsShadow.text = CoinsLabel.text;
			PriceShadow.text = PriceLabel.text;

			// A half-second bounce scale from zero up to config.scale.
			NodeAction scaleAction = NodeActionScaleTo.Create(0.5f, config.scale, false).SetInterpolator(Interpolator.BounceOutInst);

			// An empty formatted price skips the animation and the Show event, even though the
			// labels and product are already set.
			if (StringUtils.IsValid(pack[0].FormatPrice))
			{
				RunAction(NodeActionSequence.Create(new NodeAction[] { scaleAction }));
				SendAnalyticsEvent(EventType.Show);
			}
		}

		private void OnPurchaseCompleted(string result, PaymentReceipt receipt)
		{
			PSLog.L(CommonLogCategories.UI).Invoke(PSLog.Format(":PURCHASE: specialOffer => {0}", result));
			// Every result is logged, but only "completed" is reported as a purchase.
			if (result == "completed")
			{
				SendAnalyticsEvent(EventType.Buy);
			}
		}

		private void SendAnalyticsEvent(EventType eventType)
		{
			SpecialOfferEvent offerEvent;

			// Each EventType maps to its matching interaction; Show falls to the default branch.
			switch (eventType)
			{
				case EventType.Buy:
					offerEvent = new SpecialOfferEvent(SpecialOfferInteraction.BUY);
					break;
				case EventType.Hide:
					offerEvent = new SpecialOfferEvent(SpecialOfferInteraction.HIDE);
					break;
				case EventType.Press:
					offerEvent = new SpecialOfferEvent(SpecialOfferInteraction.PRESS);
					break;
				default:
					offerEvent = new SpecialOfferEvent(SpecialOfferInteraction.SHOW);
					break;
			}

			TalsavikAnalytics.Instance.RegisterSpecialOfferEvent(offerEvent);
		}
		/// <summary>
		/// Keys that fail StringUtils.IsValid return defaultValue; other keys are parsed by
		/// Utils.EnumFromStringSafe.
		/// </summary>
		public EnumType GetEnumFromStr<EnumType>(string key, EnumType defaultValue)
		{
			return (!StringUtils.IsValid(key) ? defaultValue : Utils.EnumFromStringSafe<EnumType>(key));
		}

		/// <summary>
		/// Sticker-level settings: scale and position, the label visibility flags, the pack UID to
		/// request and the decision point to knock.
		/// </summary>
		internal class StickerConfig : Hashable
		{
			[HashableField("scale", 1.0f)]
			public float scale { get; private set; }
			[HashableField("posx", 0.0f)]
			public float posx { get; private set; }
			[HashableField("posy", 0.0f)]
			public float posy { get; private set; }
			[HashableField("onlyprice", false)]
			public bool onlyPrice { get; private set; }
			[HashableField("onlycurrency", false)]
			public bool onlyCurrency { get; private set; }
			[HashableField("packtorequest", "PACK-ITEMPACK-GENERIC-LABEL")]
			public string packToRequest { get; private set; }
			[HashableField("decisionpoint", "LOBBY_BUTTON_0")]
			public string decisionPoint { get; private set; }
		}

		/// <summary>
		/// Title style: scale, position, colour and shadow colour as HTML colour strings, and the
		/// shadow offset.
		/// </summary>
		internal class TitleConfig : Hashable
		{
			[HashableField("scale", 1.0f)]
			public float scale { get; private set; }
			[HashableField("posx", 0.0f)]
			public float posx { get; private set; }
			[HashableField("posy", 0.0f)]
			public float posy { get; private set; }
			[HashableField("color", "#FFFFFFFF")]
			public string color { get; private set; }
			[HashableField("shadowcolor", "#000000FF")]
			public string shadowColor { get; private set; }
			[HashableField("shadowoffsetx", 0.0f)]
			public float shadowoffsetx { get; private set; }
			[HashableField("shadowoffsety", 0.0f)]
			public float shadowoffsety { get; private set; }
		}

		/// <summary>
		/// Same fields as TitleConfig, applied to the price labels.
		/// </summary>
		internal class PriceConfig : Hashable
		{
			[HashableField("scale", 1.0f)]
			public float scale { get; private set; }
			[HashableField("color", "#FFFFFFFF")]
			public string color { get; private set; }
			[HashableField("posx", 0.0f)]
			public float posx { get; private set; }
			[HashableField("posy", 0.0f)]
			public float posy { get; private set; }
			[HashableField("shadowcolor", "#000000FF")]
			public string shadowColor { get; private set; }
			[HashableField("shadowoffsetx", 0.0f)]
			public float shadowoffsetx { get; private set; }
			[HashableField("shadowoffsety", 0.0f)]
			public float shadowoffsety { get; private set; }
		}

		/// <summary>
		/// Same fields as TitleConfig, applied to the coin labels.
		/// </summary>
		internal class CurrencyConfig : Hashable
		{
			[HashableField("scale", 1.0f)]
			public float scale { get; private set; }
			[HashableField("posx", 0.0f)]
			public float posx { get; private set; }
			[HashableField("posy", 0.0f)]
			public float posy { get; private set; }
			[HashableField("color", "#FFFFFFFF")]
			public string color { get; private set; }
			[HashableField("shadowcolor", "#000000FF")]
			public string shadowColor { get; private set; }
			[HashableField("shadowoffsetx", 0.0f)]
			public float shadowoffsetx { get; private set; }
			[HashableField("shadowoffsety", 0.0f)]
			public float shadowoffsety { get; private set; }
		}
	}
}
