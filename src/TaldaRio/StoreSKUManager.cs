/*
 * Fetches the store products for the current platform and game version from the game server and
 * hands them to a callback as SKU and ProductType pairs. RequestDevicePayments builds the request
 * URL and then chooses one of two transports: a blocking client when the application is not
 * playing, or HTTPClient at runtime. Both transports finish in ParseResponse. A transport error or
 * an unreadable top-level response gives the callback an empty array and false. Otherwise it gets
 * the parsed products and true, even if some entries were skipped.
 */
namespace TaldaRio {
	using TaldaRio.Extensions;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
    using UnityEngine.Purchasing;

	public static class StoreSKUManager {
		private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.StoreSKUs;
		private const string GAME_VERSION_ARGUMENT = "version";
		private const string CONSUMABLE_PRODUCT_VALUE = "InAppProduct";
		private const string SUBSCRIPTION_PRODUCT_VALUE = "SubscriptionProduct";
		
		public class StoreProductDefinition {
			public string sku;
			public ProductType type;
			
			public StoreProductDefinition(string sku, ProductType type) {
				this.sku = sku;
				this.type = type;
			}
		}
		////////////////////////
		// Public interface
		public static void RequestDevicePayments(Action<StoreProductDefinition[], bool> onRequest) {
			PSLog.L(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format("Requesting SKU's"));

			// The path is host/api/payment/<platform label>/<game name>/devicePayments, and
			// BuildURL appends the game version as the "version" query parameter.
			string url = $"{ProjectSettings.GetGameHost()}/api/payment/{ProjectSettings.GetPlatformLabel()}/{ProjectSettings.GetGameName()}/devicePayments";
			Dictionary<string, object> queryParams = new Dictionary<string, object>();
			queryParams.Add(GAME_VERSION_ARGUMENT, ProjectSettings.GetGameVersionLabel());
			url = url.BuildURL(queryParams);
			
			// Outside play mode the request blocks, so onRequest has already run by the time this
			// method returns.
			if (!Application.isPlaying) {
				EditorGet(url, onRequest);
			} else {
				RuntimeGet(url, onRequest);
			}
		}
		////////////////////////
		// Private members
		private static void EditorGet(string url, Action<StoreProductDefinition[], bool> onRequest) {
			using (PSWebClient client = new PSWebClient(null, true)) {
#pragma warning disable 618
				PSWebClient.PSWebResponse response = client.GetSync(url);
#pragma warning restore 618
				if (response.IsError) {
					PSLog.E(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format("Requesting SKU's with error: {0}", new object[] { response.Error }));
					onRequest.Invoke(new StoreProductDefinition[0], false);
					return;
				}

				ParseResponse(response.Result, onRequest);
			}
		}

		private static void RuntimeGet(string url, Action<StoreProductDefinition[], bool> onRequest) {
			HTTPClient.Instance.Get(url, (HTTPClient.ResponseData response) => {
				if (response.HasError) {
					PSLog.E(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format("Requesting SKU's with error: {0}", new object[] { response.DisplayError }));
					onRequest.Invoke(new StoreProductDefinition[0], false);
					return;
				}

				ParseResponse(response.GetResultString(), onRequest);
			}, 30f);
		}
		
		/// <summary>
		/// Expects a JSON object keyed by payment platform, holding an array of one-entry objects
		/// that map a SKU to a type string. For example, {"&lt;platform&gt;": [{"coins_100":
		/// "InAppProduct"}]} yields one Consumable definition with sku "coins_100".
		/// </summary>
		private static void ParseResponse(string response, Action<StoreProductDefinition[], bool> onRequest) {

			Hashtable responseHash = response.FromJSONString() as Hashtable;
			if (responseHash == null) {
				PSLog.E(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format("Couldn't parse server response: {0}", new object[] { response }));
				onRequest.Invoke(new StoreProductDefinition[0], false);
				return;
			}

			// Only the array under the current payment platform's key is read, and entries for
			// other platforms are ignored.
			ArrayList productArray = responseHash[ProjectSettings.GetPaymentPlatform()] as ArrayList;
			if (productArray == null) {
				PSLog.E(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format("Expecting an array in server response: {0}", new object[] { response }));
				onRequest.Invoke(new StoreProductDefinition[0], false);
				return;
			}
			
			// Bad entries are logged and skipped, so the result can be shorter than productArray.
			List<StoreProductDefinition> products = new List<StoreProductDefinition>(productArray.Count);
			for (int i = 0; i < productArray.Count; ++i) {
				Hashtable itemHash = productArray[i] as Hashtable;

				if (itemHash == null) {
					PSLog.W(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format("Expecting an object as array {0}th element of array: {1}", new object[] { i, response }));
					continue;
				}

				string itemKey = null;
				try {
					// Only the first key is taken as the SKU. Hashtable key order is not defined,
					// so each item is expected to hold exactly one key.
					foreach (object key in itemHash.Keys) {
						itemKey = key as string;
						break;
					}

					// For an empty item, itemKey stays null and indexing with a null key throws. A
					// value that is not a string makes GetProductType throw. The catch below logs
					// either case and drops the item.
					ProductType type = GetProductType(itemHash[itemKey] as string);

					products.Add(new StoreProductDefinition(itemKey, type));
				} catch (Exception e) {
					PSLog.E(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format("Error parsing product {0} with error: {1}", new object[] { (itemKey != null) ? itemKey : itemHash.ToJSONString(), e.Message }));
				}
			}

			onRequest.Invoke(products.ToArray(), true);
		}
		
		/// <summary>
		/// Matching is exact and case-sensitive. Any other value throws, and so does a null
		/// typeString, through Equals.
		/// </summary>
		private static ProductType GetProductType(string typeString) {
			if (typeString.Equals(CONSUMABLE_PRODUCT_VALUE)) {
				return ProductType.Consumable;
			}

			if (typeString.Equals(SUBSCRIPTION_PRODUCT_VALUE)) {
				return ProductType.Subscription;
			}
			
			throw new Exception("Invalid product type received");
		}
	}
}
