/*
 * Holds the client-side store state: one list provider per store collection, plus a flat list of
 * the player's inventory entries. Both are refilled from REST responses. RequestCollections
 * rebuilds StoreItemLists. RequestInventory then matches each inventory group to a provider by
 * collection Id and appends owned items that provider lacks, so collections need loading before
 * inventory. Buy results go out through the OnReceivedBuyItem delegate, and ItemsPreferedSort
 * reads InventoryItemList when ranking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Model.Store;
using static TaldaRio.UI.UITypes;

namespace TaldaRio
{
    public class StoreManager : SingletonDefault<StoreManager>
    {
        public delegate void OnReceivedBuyItemDelegate(string result);

        public OnReceivedBuyItemDelegate OnReceivedBuyItem;
        public delegate void OnReceivedUseItemDelegate(string result);

        public OnReceivedBuyItemDelegate OnReceivedUseItem;
        
        /// <summary>
        /// Rebuilt from scratch on each successful RequestCollections, then extended by
        /// RequestInventory.
        /// </summary>
        public List<StoreItemListProvider> StoreItemLists = new List<StoreItemListProvider>();


        /// <summary>
        /// Cleared and refilled by RequestInventory. ItemsPreferedSort searches it to find owned
        /// and in-use items.
        /// </summary>
        public List<UserInventoryItem> InventoryItemList = new List<UserInventoryItem>();
        public class StoreItemListProvider : ListDataProvider<EquipmentItem> 
        {
            public string Uid { get; private set; }
            public short Id { get; private set; }

            public StoreItemListProvider(int capacity = 0) : base(capacity)
            {
            }

            public StoreItemListProvider(List<EquipmentItem> items) : base(items)
            {
            }

            /// <summary>
            /// Tags the provider with its collection's Id and Uid. RequestInventory finds providers
            /// by this Id.
            /// </summary>
            public void UpdateIds(short id, string uid)
            {
                this.Id = id;
                this.Uid = uid;
            }
        }

        public void RequestEquipmentTypeSummary(string equipmentTypes, Action<EquipmentTypeSummary> onSuccess, Action<string> onError)
        {
            StoreApiRequests.GetEquipmentTypeSummary(delegate(Hashtable sum)
            {
                // The summary is passed on as wrapped, without a null check, unlike the
                // collections and inventory handlers.
                EquipmentTypeSummary summary = SFSObjectWrapper<EquipmentTypeSummary>.CreateOrNull(sum);
                onSuccess.SafeInvoke(summary);
            }, onError, equipmentTypes);
        }

        public void RequestCollections(Action<StoreItemsCollection> onSuccess, Action<string> onError)
        {
            StoreApiRequests.GetCollections(delegate(Hashtable items)
            {
                StoreItemsCollection collectionData = SFSObjectWrapper<StoreItemsCollection>.CreateOrNull(items);
                if (collectionData == null)
                {
                    onError.SafeInvoke("Could not parse collections response");
                    return;
                }
                // Runs only after a successful parse, so a response that fails to parse leaves the
                // previous lists intact.
                StoreItemLists.Clear();
                foreach (StoreCollection t in collectionData.Collections)
                {                                    
                    var data = new StoreItemListProvider();
                    data.UpdateIds(t.Id, t.Uid);
                    data.AddRange(t.CollectionItems);
                    StoreItemLists.Add(data);
                    // Notifies listeners after the provider is filled and added, so they see the
                    // complete list.
                    data.NotifyChanged();
                }
                
                onSuccess.SafeInvoke(collectionData);
            }, onError);
        }
        
        
        public void RequestInventory(Action<EquipmentInventories> onSuccess, Action<string> onError)
        {
            StoreApiRequests.GetInventory(delegate(Hashtable items)
            {
                // Clears before the parse check, so an unparsable response still empties the
                // inventory list.
                InventoryItemList.Clear();
                EquipmentInventories inventory = SFSObjectWrapper<EquipmentInventories>.CreateOrNull(items);
                if (inventory == null)
                {
                    onError.SafeInvoke("Could not parse inventory response");
                    return;
                }
                foreach (var data in inventory.Inventories)
                {
                    // A group whose collection Id matches no provider only adds its entries to
                    // InventoryItemList.
                    StoreItemListProvider storeData = StoreItemLists.Find(x => x.Id == data.storeCollection.Id);
                    InventoryItemList.AddRange(data.InventoryItems);
                    
                    if (storeData != null)
                    {
                        foreach (var inventoryItem in data.InventoryItems)
                        {
                            // Skips items the provider already holds by Id, so repeated inventory
                            // loads do not duplicate store items.
                            var item = storeData.GetListData().Find(x=>x.Id == inventoryItem.item.Id);
                            if(item == null)
                                storeData.Add(inventoryItem.item);
                        }
                    }
                }

                onSuccess.SafeInvoke(inventory);
            }, onError);
        }
        
        public void RequestItemById(int itemId, Action<EquipmentItem> onSuccess, Action<string> onError)
        {


            StoreApiRequests.GetItemById(itemId, delegate (Hashtable item)
            {
                EquipmentItem inventory = SFSObjectWrapper<EquipmentItem>.CreateOrNull(item);
                onSuccess.SafeInvoke(inventory);
            }, onError);
        }

        public void SendBuyItem(int idItem, string currencyType, long idReceiverGift = 0, string messageGift = "", Action<string> onError = null)
        {
            // Success goes through OnReceivedBuyItemCallback to the OnReceivedBuyItem delegate,
            // while errors reach onError directly.
            StoreApiRequests.PostBuyItem(OnReceivedBuyItemCallback, onError, idItem, currencyType, idReceiverGift, messageGift);
        }

        public void SendUseItem(long idInventoryItem, Action<string> onSuccess = null, Action<string> onError = null)
        {
            StoreApiRequests.PostUseItem(onSuccess, onError, idInventoryItem);
        }

        public void SendUnUseItem(long idInventoryItem, Action<string> onSuccess = null, Action<string> onError = null)
        {
            StoreApiRequests.PostUnUseItem(onSuccess, onError, idInventoryItem);
        }

        private void OnReceivedBuyItemCallback(string result)
        {
            // Without a subscriber, the result is dropped.
            if (OnReceivedBuyItem != null)
                OnReceivedBuyItem(result);
        }
        
        public void OnReceiveUseItemCallback(string result)
        {
            if (OnReceivedUseItem != null)
                OnReceivedUseItem(result);
        }
    }
}
