/*
 * Holds a pending Unity IAP product awaiting verification, with the user it belongs to, an attempt
 * count and the last error. The constructor parses the product's JSON receipt: it Base64-encodes
 * the UTF-8 bytes of Payload and copies TransactionID. IncrementAttempts updates retry state,
 * IsValidUser compares against the current player, and DumpValues logs the fields.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Text;
using TaldaRio.Extensions;
using TaldaRio.Settings;

namespace TaldaRio
{
	public class PaymentReceipt
	{
		public PaymentReceipt(Product pendingProduct, long userId, int verifyAttempts, string lastError)
		{
			PendingProduct = pendingProduct;
			// pendingProduct must be non-null, because its definition is read immediately.
			Id = PendingProduct.definition.id;
			// Receipt and TransactionID stay null when there is no receipt, the JSON does not
			// parse or a key is absent.
			if (PendingProduct.hasReceipt)
			{
				var jDecoded = pendingProduct.receipt.FromJSONString();
				if (jDecoded != null)
				{
					if (jDecoded.Contains("Payload"))
					{
						// For example, a Payload of "ab" becomes bytes 0x61 0x62, which encode to
						// "YWI=".
						Receipt = System.Convert.ToBase64String(System.Text.UTF8Encoding.UTF8.GetBytes(jDecoded["Payload"] as string));
					}
					if (jDecoded.Contains("TransactionID"))
					{
						TransactionID = jDecoded["TransactionID"] as string;
					}
				}
			}
			UserId = userId;
			VerifyAttempts = verifyAttempts;
			// A null or empty lastError is stored as "".
			LastError = !string.IsNullOrEmpty(lastError) ? lastError : "";
		}

		public Product PendingProduct { get; private set; }
		public string Id { get; private set; }
		public string Receipt { get; private set; }
		public string TransactionID { get; private set; }
		public long UserId { get; private set; }
		public string LastError { get; private set; }
		public int VerifyAttempts { get; private set; }

		public bool IsValidUser
		{
			get
			{
				// A UserId of 0 matches any player.
				return UserId == 0 || UserId == GameController.Instance.Client.GetPlayerTalsavikId();
			}
		}

		public void IncrementAttempts(string error)
		{
			// The count grows even when error is empty. In that case LastError keeps its earlier
			// text.
			VerifyAttempts++;
			if (!string.IsNullOrEmpty(error))
				LastError = error;
		}

		public void DumpValues()
		{
			// The output is split across several Debug.Log calls, so the receipt and each block
			// appear as separate log entries.
			var sb = new StringBuilder();
			sb.AppendLine("{");
			sb.Append("PaymentReceipt:\n\t");
			sb.Append("PendingProduct:\n\t\t");
			sb.Append("metadata:\n\t\t\t");
			sb.AppendFormat("localizedPriceString: {0}\n\t\t\t", PendingProduct.metadata.localizedPriceString);
			sb.AppendFormat("localizedDescription: {0}\n\t\t\t", PendingProduct.metadata.localizedDescription);
			sb.AppendFormat("localizedPrice: {0}\n\t\t\t", PendingProduct.metadata.localizedPrice);
			sb.AppendFormat("localizedTitle: {0}\n\t\t\t", PendingProduct.metadata.localizedTitle);
			Debug.Log(sb.ToString());
			sb = new StringBuilder();
			sb.AppendFormat("receipt: {0}\n\t\t", PendingProduct.receipt);
			Debug.Log(sb.ToString());
			sb = new StringBuilder();
			sb.AppendFormat("availableToPurchase: {0}\n\t\t", PendingProduct.availableToPurchase);
			sb.Append("definition:\n\t\t\t");
			sb.AppendFormat("id: {0}\n\t\t\t", PendingProduct.definition.id);
			sb.AppendFormat("storeSpecificId: {0}\n\t\t\t", PendingProduct.definition.storeSpecificId);
			sb.AppendFormat("type: {0}\n\t\t\t", PendingProduct.definition.type);
			sb.AppendFormat("hasReceipt: {0}\n\t\t\t", PendingProduct.hasReceipt);
			sb.AppendFormat("transactionID: {0}\n\t\t\t", PendingProduct.transactionID);
			sb.AppendFormat("Id: {0}\n\t", Id);
			Debug.Log(sb.ToString());
			sb = new StringBuilder();
			sb.AppendFormat("Receipt: {0}\n\t", Receipt);
			Debug.Log(sb.ToString());
			sb = new StringBuilder();
			sb.AppendFormat("TransactionID: {0}\n\t", TransactionID);
			sb.AppendFormat("UserId: {0}\n\t", UserId);
			sb.AppendFormat("LastError: {0}\n\t", LastError);
			sb.AppendFormat("VerifyAttempts: {0}\n\t", VerifyAttempts);
			sb.AppendFormat("isValidUser: {0}\n\t", IsValidUser);
			sb.AppendLine("}");
			Debug.Log(sb.ToString());
		}
	}
}
