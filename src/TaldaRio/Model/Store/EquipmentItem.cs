/*
 * Wraps store and inventory payloads as typed objects whose scalar properties read keys from the
 * underlying data on each access and fall back to fixed defaults. Nested lists and objects are
 * built once, in UpdateObject overrides. StoreItemsCollection and EquipmentInventories first parse
 * an index list and then fetch each entry's items from a separate keyed object, using the entry's
 * Id as a string key. ItemsPreferedSort ranks store items by combining the player's inventory held
 * in StoreManager with the order of a provider's list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Store
{
    public class EquipmentItem : SFSObjectWrapper<EquipmentItem>
    {
        /// <summary>
        /// Set at the end of UpdateObject from EquipmentTypesApiRest. It stays COMMON when no
        /// recognised category id is present.
        /// </summary>
        public CategoryType Category;

        public EquipmentItem(object obj) : base(obj)
        {
        }

        public int Id
        {
            // Defaults to -1 when the key is absent. Equals and GetHashCode depend only on this
            // value.
            get { return GetInt("id", -1); }
        }         
        public int CostCredits
        {
            get { return GetInt("costCredits", -1); }
        }

        public int DiscountCredits
        {
            get { return GetInt("discountCredits", 0); }
        }
        
        public int CostCoins
        {
            get { return GetInt("costCoins", -1); }
        }
        
        /// <summary>
        /// Filled in UpdateObject. GetLevel and ItemsPreferedSort read it, and an item with no
        /// types sorts apart from one that has types.
        /// </summary>
        public List<EquipmentTypes> Types { get; private set; }

        public int MaxUses
        {
            get { return GetInt("maxUses", 0); }
        }

        public bool ShowOnInventory
        {
            get { return GetBool("showOnInventory", true); }
        }

        public int requiredLevel
        {
            get { return GetInt("requiredlevel", -1); }
        }

        public Translation Translated
        {
            get { return SFSObjectWrapper<Translation>.CreateOrNull(GetObject("translated", null)); }
        }

        public int DiscountCoins
        {
            get { return GetInt("discountCoins", 0); }
        }

        public long Modified
        {
            get { return GetLong("modified", 0); }
        }

        public bool Active
        {
            get { return GetBool("active", true); }
        }

        public List<EquipmentTypeApiRest> EquipmentTypesApiRest { get; private set; }

        public StoreGraphicApiRest StoreGraphicApiRest { get; private set; }

        public CurrencyPackItem CurrencyPack { get; private set; }


        public override void UpdateObject()
        {
            base.UpdateObject();
            // Types and EquipmentTypesApiRest both wrap the same "equipmentTypes" key as two
            // different wrapper types. Types feeds level parsing and sorting, and
            // EquipmentTypesApiRest feeds category detection.
            Types = SFSObjectWrapper<EquipmentTypes>.CreateFromArray(GetCollection("equipmentTypes", new Sfs2X.Entities.Data.SFSArray()));
            EquipmentTypesApiRest = SFSObjectWrapper<EquipmentTypeApiRest>.CreateFromArray(GetCollection("equipmentTypes", new ArrayList()));
            StoreGraphicApiRest = SFSObjectWrapper<StoreGraphicApiRest>.CreateOrNull(GetObject("storeGraphic", null));
            CurrencyPack = SFSObjectWrapper<CurrencyPackItem>.CreateOrNull(GetObject("currencyPack", null));

            // Must run after EquipmentTypesApiRest is assigned above, because GetCategoryItem
            // iterates that list.
            Category = GetCategoryItem();
        }
        
        /// <summary>
        /// Scans the types in list order and returns on the first id that matches one of the three
        /// category ids. For example, a list holding the RARE id and then the COMMON id yields
        /// RARE. An empty list, or one with no matching id, falls through to COMMON.
        /// </summary>
        private CategoryType GetCategoryItem()
        {
            if (EquipmentTypesApiRest.Count > 0)
            {
                foreach (EquipmentTypeApiRest type in EquipmentTypesApiRest)
                {
                    if (type.Id == "bingodreamz.powerUpCategory.COMMON")
                        return CategoryType.COMMON;
                    if (type.Id == "bingodreamz.powerUpCategory.UNCOMMON")
                        return CategoryType.UNCOMMON;
                    if (type.Id == "bingodreamz.powerUpCategory.RARE")
                        return CategoryType.RARE;
                }
            }

            return CategoryType.COMMON;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type as well as the same Id, so an instance of a
            // different type is never equal even when its Id matches.
            return obj.GetType() == GetType() && Id == ((EquipmentItem) obj).Id;
        }

        public override int GetHashCode()
        {
            // Uses Id as the hash, which keeps equal items in the same hash bucket as Equals
            // demands.
            return Id;
        }

        public bool CanBuy()
        {
            // Returns false, without checking balances, when there is no game client instance or
            // no player.
            return GameClient.Instance != null && GameClient.Instance.Player != null && CanBuy(GameClient.Instance.Player.UserVariables);
        }

        /// <summary>
        /// Either currency is enough. With 50 coins against CostCoins 100 and 10 credits against
        /// CostCredits 5, the result is true. A cost missing from the data reads as -1, so its
        /// comparison passes for any non-negative balance.
        /// </summary>
        public bool CanBuy(UserVariables user)
        {
            return user.Coins >= CostCoins || user.Credits >= CostCredits;
        }

        public enum CategoryType
        {
            COMMON = 0,
            UNCOMMON = 1,
            RARE = 2
        }

        /// <summary>
        /// Builds a comparer that holds the list returned by the provider's GetListData at creation
        /// time. Index-based ordering follows that list.
        /// </summary>
        public static IComparer<EquipmentItem> PreferedSort(StoreManager.StoreItemListProvider list)
        {
            ItemsPreferedSort sort = new ItemsPreferedSort();
            sort.SetList(list);
            return sort;
        }
    }

    public class EquipmentTypes : SFSObjectWrapper<EquipmentTypes>
    {
        public EquipmentTypes(object obj) : base(obj)
        {
        }
        
        public string Id
        {
            get { return GetString("id", string.Empty);}
        }
    }

    public class EquipmentInventoryItem : SFSObjectWrapper<EquipmentInventoryItem>
    {
        public EquipmentInventoryItem(object obj) : base(obj)
        {
        }

        public long Id
        {
            get { return GetLong("id", 0); }
        }

        public EquipmentItem Item { get; private set; }

        public int RemainingUses
        {
            get { return GetInt("remainingUses", 0); }
        }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // Supplies an empty object when "item" is missing, so the wrapper is built from empty
            // data rather than from the null fallback.
            Item = SFSObjectWrapper<EquipmentItem>.CreateOrNull(GetObject("item", new Sfs2X.Entities.Data.SFSObject()));
        }

        /// <summary>
        /// Returns the first whole number found in any type id, checking types in order. For
        /// example, an id containing "lvl12" gives 12, and the loop stops there. Types without
        /// digits are skipped. With no types, or no digits anywhere, the result is 0.
        /// </summary>
        public int GetLevel()
        {
            int result = 0;
            for (int i = 0; i < Item.Types.Count; i++)
            {
                var typeItem = Item.Types[i];
                string resultString = System.Text.RegularExpressions.Regex.Match(typeItem.Id, @"\d+").Value;
                // A failed TryParse writes 0 into result, so a type without digits resets the
                // value before the next type is tried.
                bool parsed = Int32.TryParse(resultString, out result);
                if (parsed)
                    break;
            }

            return result;
        }
    }

    public class CurrencyPackItem : SFSObjectWrapper<CurrencyPackItem>
    {
        public CurrencyPackItem(object obj) : base(obj)
        {
        }

        public short Id
        {
            get { return GetShort("id", 0); }
        }

        public string Uid
        {
            get { return GetString("uid", string.Empty); }
        }

        public Translation Translated
        {
            get { return SFSObjectWrapper<Translation>.CreateOrNull(GetObject("translated", null)); }
        }

        public bool Archived
        {
            get { return GetBool("archived", false); }
        }

        public long Modified
        {
            get { return GetLong("modified", 0); }
        }

        public int Order
        {
            get { return GetInt("order", 0); }
        }

    }
    
    public class StoreItemsCollection : SFSObjectWrapper<StoreItemsCollection>
    {
        public StoreItemsCollection(object obj) : base(obj)
        {
        }

        public List<StoreCollection> Collections { get; private set; }
        public StoreCollectionItems CollectionItems { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // Collections is parsed before CollectionItems, and both must exist before the loop
            // below runs.
            Collections = SFSObjectWrapper<StoreCollection>.CreateFromArray(GetCollection("collections", new ArrayList()));
            CollectionItems = SFSObjectWrapper<StoreCollectionItems>.CreateOrNull(GetObject("itemsByCollection", null));

            foreach (var collection in Collections)
            {
                // Each collection's items sit under its numeric Id as a string key. For example,
                // Id 3 reads the array stored under "3".
                collection.UpdateItems(CollectionItems.GetItems(collection.Id.ToString()));
            }
        }
    }

    public class StoreCollection : SFSObjectWrapper<StoreCollection>
    {
        public StoreCollection(object obj) : base(obj)
        {
        }

        public short Id
        {
            get { return GetShort("id", 0); }
        }

        public string Uid
        {
            get { return GetString("uid", string.Empty); }
        }

        public Translation Translated
        {
            get { return SFSObjectWrapper<Translation>.CreateOrNull(GetObject("translated", null)); }
        }

        public List<EquipmentItem> CollectionItems { get; private set; }
        public override void UpdateObject()
        {
            base.UpdateObject();
        }

        public void UpdateItems(List<EquipmentItem> items)
        {
            // Stores the given list reference as is. StoreManager later copies these items into
            // its own providers.
            CollectionItems = items;
        }
    }
    
    public class StoreCollectionItems : SFSObjectWrapper<StoreCollectionItems> 
    {
        public StoreCollectionItems(object obj) : base(obj)
        {
        }

        public List<EquipmentItem> GetItems(string collection)
        {
            // The collection argument is a key into this object. A missing key yields an empty
            // list.
            return SFSObjectWrapper<EquipmentItem>.CreateFromArray(GetCollection(collection, new ArrayList()));
        }
    }

    public class EquipmentInventories : SFSObjectWrapper<EquipmentInventories>
    {
        public EquipmentInventories(object obj) : base(obj)
        {
        }

        public List<EquipmentInventory> Inventories { get; private set; }
        public InventoriesItems InventoryItems { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // Inventory groups are listed in order, and their items are stored separately under
            // "inventoryByEquipmentTypeOrder".
            Inventories = SFSObjectWrapper<EquipmentInventory>.CreateFromArray(GetCollection("equipmentTypeInventoryOrders", new ArrayList()));
            InventoryItems = SFSObjectWrapper<InventoriesItems>.CreateOrNull(GetObject("inventoryByEquipmentTypeOrder", null));
            
            foreach (var data in Inventories)
            {
                // Each group's items are keyed by the group's Id as a string, the same scheme
                // StoreItemsCollection uses.
                List<UserInventoryItem> items = InventoryItems.GetInventoryItems(data.Id.ToString());
                data.UpdateItems(items);
            }
        }
    }

    public class EquipmentInventory : SFSObjectWrapper<EquipmentInventory>
    {
        public EquipmentInventory(object obj) : base(obj)
        {
        }

        public short Id
        {
            get { return GetShort("id", 0); }
        }

        public EquipmentTypes InventoryEquipped { get; private set; }

        public StoreCollection storeCollection { get; private set; }

        public List<UserInventoryItem> InventoryItems { get; private set; }
        public override void UpdateObject()
        {
            base.UpdateObject();
            // StoreManager.RequestInventory matches this collection's Id against its providers to
            // decide where owned items belong.
            storeCollection = SFSObjectWrapper<StoreCollection>.CreateOrNull(GetObject("storeCollection", null));
            InventoryEquipped = SFSObjectWrapper<EquipmentTypes>.CreateOrNull(GetObject("equipmentType", null));
            
        }
        
        public void UpdateItems(List<UserInventoryItem> items)
        {
            InventoryItems = items;
        }
    }

    public class InventoriesItems : SFSObjectWrapper<InventoriesItems>
    {
        public InventoriesItems(object obj) : base(obj)
        {
        }

        public List<UserInventoryItem> InventoryItems { get; private set; }

        /// <summary>
        /// Overwrites the InventoryItems property on every call, so it holds only the most recently
        /// requested key's items. The returned list is a new list, separate from that property.
        /// </summary>
        public List<UserInventoryItem> GetInventoryItems(string collection)
        {
            InventoryItems = SFSObjectWrapper<UserInventoryItem>.CreateFromArray(GetCollection(collection, new ArrayList()));
            var result = new List<UserInventoryItem>();
            foreach (var item in InventoryItems)
            {
                result.Add(item);
            }

            return result;
        }
    }

    public class UserInventoryItem : SFSObjectWrapper<UserInventoryItem>
    {
        public UserInventoryItem(object obj) : base(obj)
        {
        }

        public long Id
        {
            get { return GetLong("id", -1); }
        }   
        
        public EquipmentItem item { get; private set; }
        public InventoryEquipped EquipmentType { get; private set; }
        
        public bool BeingUsed
        {
            get { return GetBool("beingUsed", false); }
        }

        public override void UpdateObject()
        {
            // Item and EquipmentType are rebuilt from the "item" and "equipmentType" keys, which
            // may be absent.
            item = SFSObjectWrapper<EquipmentItem>.CreateOrNull(GetObject("item", null));
            EquipmentType = SFSObjectWrapper<InventoryEquipped>.CreateOrNull(GetObject("equipmentType", null));
        }
    }

    public class InventoryEquipped : SFSObjectWrapper<InventoryEquipped> 
    {
        public InventoryEquipped(object obj) : base(obj)
        {
        }

        public string Id
        {
            get { return GetString("id", string.Empty); }
        }
    }
    
    public class ItemsPreferedSort : IComparer<EquipmentItem>
    {
        public List<EquipmentItem> List;
        /// <summary>
        /// Compares two store items using four boolean keys, each passed to Comparison.Of, negated,
        /// and merged with |: whether the item has any types, whether its inventory entry is in
        /// use, whether the player owns it at all, and whether it sits earlier in List. Ownership
        /// means an entry in StoreManager.InventoryItemList whose item Id matches.
        /// </summary>
        public int Compare(EquipmentItem x, EquipmentItem y)
        {
            UserInventoryItem UserX = StoreManager.Instance.InventoryItemList.Find(item => item.item.Id == x.Id);
            UserInventoryItem UserY = StoreManager.Instance.InventoryItemList.Find(item => item.item.Id == y.Id);
            // FindIndex returns -1 for an item missing from List, so such an item counts as
            // earlier than any listed one.
            var IndexX = List.FindIndex(item => item.Id == x.Id);
            var IndexY = List.FindIndex( item => item.Id == y.Id);
            return (~Comparison.Of<bool>(x.Types.Count != 0, y.Types.Count != 0) |

                   ~Comparison.Of<bool>(UserX != null && UserX.BeingUsed, UserY != null && UserY.BeingUsed) |

                   ~Comparison.Of<bool>(UserX != null, UserY != null) |

                   ~Comparison.Of<bool>(IndexX < IndexY, IndexY < IndexX)).Ord;
        }

        public void SetList(StoreManager.StoreItemListProvider list)
        {
            // SetList must be called before Compare, because Compare reads List.
            List = list.GetListData();
        }
    }
}
