/*
 * Fortumo purchases of one product, Coins. Init installs a handler that throws on any result that
 * arrives outside a purchase. When Fortumo is enabled in settings, BeginPurchase re-initializes
 * the plugin with a handler that maps the result to the callback, then starts the purchase.
 */
using System;

namespace TaldaRio
{
	public class FortumoPayments : PersistentSingleton<FortumoPayments, HideInHierarchy>, IPaymentSystem<FortumoPayments, FortumoPayments.Coins>
	{
		public class Coins : IProduct<FortumoPayments, Coins>
		{
			public string ItemId { get { return "monedas"; } }

			/// <summary>
			/// Every Coins instance is equal to every other, so a constant hash is consistent with
			/// Equals.
			/// </summary>
			public override int GetHashCode()
			{
				return 0;
			}

			public override bool Equals(object other)
			{
				return other is Coins;
			}
		}

		public void Init()
		{
			Fortumo.FortumoPlugin.InitFortumo(delegate(string result)
			{
				throw new Exception("Fortumo purchase invoked outside of FortumoPaymentSystem.BeginPurchase with result " + result);
			});
		}

		public void BeginPurchase(Coins coins, PaymentZone z, OnPurchaseFinishedDelegate callback)
		{
			// When Fortumo is disabled, no per-purchase handler is installed before MakePurchase
			// is called.
			if (Settings.PaymentsServerSettings.Providers.Fortumo.Enabled)
			{
				Fortumo.FortumoPlugin.InitFortumo(delegate(string result)
				{
					OnFortumoOperation(result, callback);
				});
			}

			Fortumo.FortumoPlugin.MakePurchase(coins.ItemId);
		}

		private static void OnFortumoOperation(string result, OnPurchaseFinishedDelegate callback)
		{
			// Only "billed" counts as completed. Every other result, including null, is reported
			// as failed.
			if (result == "billed")
				callback("completed", null);
			else
				callback("failed", null);
		}
	}
}
