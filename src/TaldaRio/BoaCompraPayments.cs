/*
 * Runs a BoaCompra purchase in two steps. BeginPurchase first asks the game server, through
 * RequestPaymentRequestParams, for the request parameters of a CurrencyPack. RequestPaymentIframe
 * then posts those parameters as a form body to the returned Url inside a webview popup. Errors
 * from validation, the HTTP call or parsing reach the purchase callback as "failed", while the
 * webview's result string is passed through unchanged. CurrencyPack wraps server pack data and
 * records in Ok whether all four required fields were present.
 */
using TaldaRio.Extensions;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace TaldaRio
{
	public class BoaCompraPayments : PersistentSingleton<BoaCompraPayments, HideInHierarchy>, IPaymentSystem<BoaCompraPayments, BoaCompraPayments.CurrencyPack>
	{
		private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Store;

		public class CurrencyPack : SFSObjectWrapper<CurrencyPack>, IProduct<BoaCompraPayments, CurrencyPack>
		{
			public bool Ok { get; private set; }
			public string Currency;
			public string FormatPrice;
			public short IdCurrencyPack;
			public long IdCurrencyPackFilter;

			public CurrencyPack(object obj) : base(obj)
			{
			}

			public override void UpdateObject()
			{
				base.UpdateObject();
				// Ok is reset on each update, then cleared by any missing or empty field. Packs
				// with Ok false are rejected before any network call.
				Ok = true;
				Currency = GetString("currency", null);
				if (string.IsNullOrEmpty(Currency))
					Ok = false;

				FormatPrice = GetString("formatPrice", null);
				if (string.IsNullOrEmpty(FormatPrice))
					Ok = false;

				// -1 is the default for a missing id and marks the pack invalid.
				IdCurrencyPack = GetShort("idCurrencyPack", -1);
				if (IdCurrencyPack == -1)
					Ok = false;

				IdCurrencyPackFilter = GetLong("idCurrencyPackFilter", -1);
				if (IdCurrencyPackFilter == -1)
					Ok = false;
			}

			public override int GetHashCode()
			{
				// The pack id goes into the high 16 bits and the filter, cut to int, is ORed in.
				// For example, id 3 and filter 7 give 196608 | 7 = 196615. Packs equal under
				// Equals get equal hashes.
				return IdCurrencyPack << 16 | (int)IdCurrencyPackFilter;
			}

			public override bool Equals(object other)
			{
				var otherCurrencyPack = other as CurrencyPack;
				return otherCurrencyPack != null && IdCurrencyPack == otherCurrencyPack.IdCurrencyPack && IdCurrencyPackFilter == otherCurrencyPack.IdCurrencyPackFilter;
			}
		}

		public static string GetProductPriceLabel(CurrencyPack pack)
		{
			return pack.FormatPrice;
		}

		public void BeginPurchase(CurrencyPack pack, PaymentZone z, OnPurchaseFinishedDelegate callback)
		{
			RequestPaymentRequestParams(pack, p =>
			{
				PSLog.L(CommonLogCategories.Store).Invoke(PSLog.Format("[BoaCompra] Got request params"));
				var postData = GetPostData(p);
				RequestPaymentIframe(p.Url, postData, result =>
				{
					PSLog.L(CommonLogCategories.Store).Invoke(PSLog.Format("[BoaCompra] Result: {0}", result));
					callback(result, null);
				});
			}, error =>
			{
				PSLog.L(CommonLogCategories.Store).Invoke(PSLog.Format("[BoaCompra] Error: {0}", error));
				// The error text is only logged. The caller receives just "failed".
				callback("failed", null);
			});
		}

		private string GetPostData(BoaCompraRequestParams reqParams)
		{
			// The keys match the HashableField names of BoaCompraRequestParams, except that
			// payment_id and url are not posted. "mobile" is fixed at "1".
			var parameters = new Dictionary<string, object>
			{
				{ "store_id", reqParams.StoreId },
				{ "return", reqParams.Return },
				{ "notify_url", reqParams.NotifyUrl },
				{ "currency_code", reqParams.CurrencyCode },
				{ "order_id", reqParams.OrderId },
				{ "order_description", reqParams.OrderDescription },
				{ "amount", reqParams.Amount },
				{ "client_email", reqParams.ClientEmail },
				{ "hash_key", reqParams.HashKey },
				{ "test_mode", reqParams.TestMode },
				{ "language", reqParams.Language },

				{ "mobile", "1" },
			};

			return parameters.ToPostBody();
		}

		private void RequestPaymentRequestParams(CurrencyPack pack, System.Action<BoaCompraRequestParams> onSuccess, System.Action<string> onError)
		{
			if (!pack.Ok)
			{
				// Validation errors call onError synchronously, before any request is made.
				onError("invalid currency pack");
				return;
			}

			string talsavikToken = GameController.Instance.Client.TalsavikToken;
			if (string.IsNullOrEmpty(talsavikToken))
			{
				onError("no talsavik token available");
				return;
			}

			// Path segments are host, game name, platform label, pack id and filter. For example,
			// id 3 and filter 7 end the path in "/3/7".
			string url = string.Format("{0}/api/payment/boacompra/{1}/{2}/{3}/{4}", GameController.Instance.GameHost, ProjectSettings.GetGameName(), ProjectSettings.GetPlatformLabel(),
			                           pack.IdCurrencyPack, pack.IdCurrencyPackFilter);

			var parameters = new Dictionary<string, object>
			{
				{ "currencyType", pack.Currency },
				{ "paymentMethod", "BOACOMPRA" },
				{ "talsavikToken", talsavikToken }
			};

			url = url.BuildURL(parameters);

			HTTPClient.Instance.Get(url, response =>
			{
				if (response.HasError)
				{
					var error = response.DisplayError;
					PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format("[BoaCompra] Error: {0}", error));
					onError(error);
				}
				else
				{
					PSLog.L(CommonLogCategories.Store).Invoke(PSLog.Format("[BoaCompra] Response: {0}", response.GetResultString()));
					var res = response.GetResultHash();
					// If the response cannot be turned into request params, onError gets a fixed
					// message.
					var reqParams = Hashable.CreateOrNull<BoaCompraRequestParams>(res);
					string message = "could not parse boacompra request params";
					if (reqParams != null)
						onSuccess(reqParams);
					else
						onError(message);
				}
			}, 30);
		}

		/// <summary>
		/// Each field is filled from the response key named in its attribute. Url gives the address
		/// the form is posted to.
		/// </summary>
		private class BoaCompraRequestParams : Hashable
		{
			[HashableField("store_id")]
			public string StoreId;
			[HashableField("return")]
			public string Return;
			[HashableField("notify_url")]
			public string NotifyUrl;
			[HashableField("currency_code")]
			public string CurrencyCode;
			[HashableField("order_id")]
			public string OrderId;
			[HashableField("order_description")]
			public string OrderDescription;
			[HashableField("amount")]
			public string Amount;
			[HashableField("client_email")]
			public string ClientEmail;
			[HashableField("hash_key")]
			public string HashKey;
			[HashableField("test_mode")]
			public string TestMode;
			[HashableField("payment_id")]
			public string PaymentId;
			[HashableField("language")]
			public string Language;

			[HashableField("url")]
			public string Url;
		}

		private void RequestPaymentIframe(string url, string postData, PaymentProcessedHandler onCompleted)
		{
			PSLog.L(CommonLogCategories.HTTPVerbose).Invoke(PSLog.Format("postData: {0}", postData));

			var scene = GameController.Instance.CurrentScene as Scene;
			// If the current scene is not a Scene, no popup opens and onCompleted is never called.
			if (scene != null)
			{
				scene.OpenPopup<PopupBoacompraWebview>(p =>
				{
					p.Init(url, postData, onCompleted);
				});
			}
		}
	}
}
