/*
 * Wraps a received SFS data object as a store item, reading each field by key with a fallback when
 * the key is absent. Pricing helpers weigh coin and credit costs against the player's balances
 * from the GameClient singleton to pick a currency, falling back to the preferred one when there
 * is no client or player. Equality and hashing rest on the item id.
 */
namespace TaldaRio 
{
	using Extensions;
	using UnityEngine;
	using TaldaRio;
	using System.Collections.Generic;
	using System.Collections;
	using Serialized = Sfs2X.Entities.Data.SFSObject;
	using System;
	using Collection = Sfs2X.Entities.Data.SFSArray;

	public class Item: SFSObjectWrapper<Item>
	{
		public string EquipmentType { get; private set; }
		public List<EquipmentTypeApiRest> EquipmentTypesApiRest { get { return SFSObjectWrapper<EquipmentTypeApiRest>.CreateFromArray (GetCollection ("equipmentTypes", new ArrayList ())); } }
		public StoreGraphicApiRest StoreGraphicApiRest { get { return SFSObjectWrapper<StoreGraphicApiRest>.CreateOrNull (GetObject ("storeGraphic", null)); } }

		/// <summary>
		/// A missing id reads as -1, so Equals and GetHashCode treat all id-less items as one item.
		/// </summary>
		public int Id { get { return GetInt ("id", -1); } }
		public int MaxUses { get { return GetInt ("maxUses", 0); } }
		public string Title { get { return GetString ("title", string.Empty); } }
		public Translation Translated { get { return SFSObjectWrapper<Translation>.CreateOrNull (GetObject ("translated", null)); } }
		public string Description { get { return GetString ("description", string.Empty); } }
		public long? MaxGames { get { return GetLong ("maxGames"); } }
		public long? Duration { get { return GetLong ("duration"); } }
		/// <summary>
		/// Null means the item has no coin price; CanBuy, GetCost and GetLowestCurrency rely on
		/// that, while CoinsPrice reads the same key but gives 0.
		/// </summary>
		public int? CostCoins { get { return GetInt ("costCoins", null); } }
		public int? CostCredits { get { return GetInt ("costCredits", null); } }

		public int DiscountCoins { get { return GetInt ("discountCoins", 0); } }
			
		public int CoinsPrice { get { return GetInt ("costCoins", 0); } }
		public int CreditsPrice { get { return GetInt ("costCredits", 0); } }

		public int DiscountCredits { get { return GetInt ("discountCredits", 0); } }

		public string StoreGraphic { get { return GetString ("storeGraphic", null); } }
		/// <summary>
		/// Maps the stored int through ScopeFromInt, so a code outside 0 to 2 reads as null.
		/// </summary>
		public ItemScope? Scope { get { return GetInt ("scope", null).Then (ScopeFromInt); } }
		public bool IsEquipable { get { return GetBool ("equipable", false); } }
		public List<Benefit> Benefits 
		{ 
			// Built on first read and kept; later reads return the same list even if the
			// underlying data changes. A missing key caches an empty list.
			get 
			{ 
				// return cache if there is one.
				if (benefitCache != null)
					return benefitCache;
				// Build from collection if there is one.
				benefitCache = ContainsKey ("benefits") ? SFSObjectWrapper<Benefit>.CreateFromArray (GetCollection ("benefits", new Collection ())) : new List<Benefit> ();

				return benefitCache;
			} 
		}
		private List<Benefit> benefitCache;

		public string[] EquipmentTypes 
		{ 
			get
			{
				if (!ContainsKey ("equipmentTypes"))
					return new string[0];

				return GetStringArray ("equipmentTypes", new string[0]);
			}
		}
        /// <summary>
        /// Currency options for this item; when non-empty, GetBestCurrency(CurrencyType) picks one
        /// of them by the player's index instead of the caller's preference.
        /// </summary>
        public List<CurrencyType> Currencies;

		public Item (object obj) : base (obj) 
		{
			EquipmentType = string.Empty;
			Currencies = new List<CurrencyType>();
		}
		public Item (object obj, string equipmentType) : base (obj) 
		{
			EquipmentType = equipmentType;
			Currencies = new List<CurrencyType> ();

		}

		public static int ToInt(ItemScope scope)
		{
			switch (scope)
			{
			case ItemScope.Global:
				return 0;
			case ItemScope.Lobby:
				return 1;
			case ItemScope.Game:
				return 2;
			default:
				return -1;
			}
		}

		/// <summary>
		/// For example 1 gives Lobby and 7 gives null, which the Scope property passes on.
		/// </summary>
		public static ItemScope? ScopeFromInt(int scope)
		{
			switch (scope)
			{
			case 0: return ItemScope.Global;
			case 1: return ItemScope.Lobby;
			case 2: return ItemScope.Game;
			default: return null;
			}
		}

		public override bool Equals (object obj)
		{
			if (ReferenceEquals (null, obj))
				return false;
			if (ReferenceEquals (this, obj))
				return true;
			if (GetType () != obj.GetType ())
				return false;

			return this.Id == ((Item)obj).Id;
		}

		public override int GetHashCode ()
		{
			return Id;
		}

		/// <summary>
		/// Coins win only when both prices exist and coins are not higher: coins 5, credits 50
		/// gives Coins; coins 50, credits 5, or any missing price, gives Credits.
		/// </summary>
		public CurrencyType GetLowestCurrency ()
		{
			int? coins = CostCoins;
			int? credits = CostCredits;
			return coins != null && credits != null && coins <= credits ? CurrencyType.Coins : CurrencyType.Credits;
		}

		/// <summary>
		/// Gets the cost of the item.
		/// </summary>
		/// <returns>The cost.</returns>
		/// <param name="currency">Currency.</param>
		public long? GetCost (CurrencyType currency)
		{
			// Widens the chosen int? price to long?, keeping null when that currency has no price.
			var cost = (currency == CurrencyType.Coins ? CostCoins : CostCredits);
			return cost != null ? cost.Value : (long?)null;
		}

		/// <summary>
		/// With a player present, a non-empty Currencies list replaces the preference with the
		/// entry at the player's index before the balance check; without one, the preference is
		/// returned with its price, 0 if missing.
		/// </summary>
		public Pair<CurrencyType, long> GetBestCurrency (CurrencyType preferedCurrecncy)
		{
             //if possible, get the testAB assigned currency type
             if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player != null)
             {
                 UserVariables user = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables;
                 if (Currencies != null && Currencies.Count > 0)
                     preferedCurrecncy = Currencies[user.GetTestANIndex(Currencies.Count)];
                 return GetBestCurrency(user, preferedCurrecncy);
             }
             else
             {
                 return new Pair<CurrencyType, long>(preferedCurrecncy, GetCost(preferedCurrecncy) ?? 0);
             }
		}

		public Pair<CurrencyType, long> GetBestCurrency (UserVariables user, CurrencyType preferedCurrecncy)
		{
			long? currencyCost = GetCost (preferedCurrecncy);
			long cost = currencyCost == null ? 0 : currencyCost.Value;

			// Keeps the preference when CanBuy() is false or the user has enough of it. Example:
			// preferred Coins costing 100, a player with 80 coins but enough credits gets Credits
			// at the credit price, 0 if unpriced.
			if (!CanBuy () || user.HasEnoughCurrency (preferedCurrecncy, cost))
				return new Pair<CurrencyType, long> (preferedCurrecncy, cost);

			var other = preferedCurrecncy.Inverse ();
			var otherCost = GetCost (other);

			return new Pair<CurrencyType, long> (other, otherCost == null ? 0 : otherCost.Value);
		}

		/// <summary>
		/// False when there is no client or player, so callers treat the item as unaffordable in
		/// that case.
		/// </summary>
		public bool CanBuy ()
		{
			return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player != null && CanBuy (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables);
		}

		public bool CanBuy (UserVariables user)
		{
			int? coins = CostCoins;
			int? credits = CostCredits;

			// True if either priced currency is covered by the balance; an item with neither price
			// can never be bought.
			return (coins != null && user.Coins >= coins.Value)
			|| (credits != null && user.Credits >= credits.Value);
		}

		public static IComparer<Item> PowerUpPreferedSort ()
		{
			return new PowerUpCoinsCreditsSort ();
		}

		public override string ToString ()
		{
			string eTypeString = string.Empty;
			foreach (string m_EType in EquipmentTypes)
			{
				eTypeString += m_EType + ";";
			}
			return string.Format ("<{0} id: {1}, EquipmentType: {2}, costCoins: {3}, costCredist: {4}>", GetType (), GetHashCode (), eTypeString, CostCoins, CostCredits);
		}

		/// <summary>
		/// Sorts PU prefering coins.
		/// </summary>
		private class PowerUpCoinsCreditsSort : IComparer<Item>
		{
			/// <summary>
			/// Compares four keys: whether each item has a coin price, the coin prices with missing
			/// read as 0, then the same two for credits; how ~ and | merge them is defined by
			/// Comparison.
			/// </summary>
			public int Compare (Item x, Item y)
			{
				return (~Comparison.Of(x.CostCoins.HasValue, y.CostCoins.HasValue)
					| ~Comparison.Of(x.CostCoins.GetValueOrDefault(), y.CostCoins.GetValueOrDefault())
					| ~Comparison.Of(x.CostCredits.HasValue, y.CostCredits.HasValue)
					| ~Comparison.Of(x.CostCredits.GetValueOrDefault(), y.CostCredits.GetValueOrDefault()))
					.Ord;
			}
		}
	}
}
