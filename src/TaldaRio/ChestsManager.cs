/*
 * Keeps the player's unopened chests in four queues, one per equipment type, and opens them
 * through the server. GetChests fetches the inventory, expands each item into one entry per
 * remaining use, and rebuilds every queue from that list. OpenChests then dequeues one entry or
 * all entries of a queue, posts their IDs, and flattens the returned benefits for the caller. The
 * queues are only assigned in GetChests' success callback, so that callback must have run before
 * OpenChests is used.
 */
using TaldaRio.Extensions;
using TaldaRio.Model.Store;
using TaldaRio.REST.Minigames;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio
{
    public class ChestsManager : SingletonDefault<ChestsManager>
    {
        public enum EquipmentType
        {
            Pack,
            PackPowerUp,
            Level,
            Chest
        };

        public Queue<EquipmentInventoryItem> LevelUpChestsToOpen { get; private set; }
        public Queue<EquipmentInventoryItem> AllChestsToOpen { get; private set; }
        public Queue<EquipmentInventoryItem> PackChestsToOpen { get; private set; }
        public Queue<EquipmentInventoryItem> PackPowerUpsChestsToOpen { get; private set; }

        /// <summary>
        /// Maps a kind to the type ID that is matched against each item's EquipmentTypesApiRest
        /// entries; Chest and any unlisted value take the default branch.
        /// </summary>
        public static string GetEquipmentType(EquipmentType equipmentType)
        {
            switch (equipmentType)
            {
                case EquipmentType.Pack:
                    return "bingodreamz.pack";
                case EquipmentType.PackPowerUp:
                    return "bingodreamz.packpowerup";
                case EquipmentType.Level:
                    return "bingodreamz.level";
                default:
                    return "bingodreamz.chest";
            }
        }


        /// <summary>
        /// Returns one entry per remaining use. An item with RemainingUses n &gt; 1 is added n - 1
        /// more times as the same object reference, and these copies are appended after all the
        /// originals. For example, items A(3) and B(1) give [A, B, A, A], while an item with 0 or 1
        /// uses appears once.
        /// </summary>
        private List<EquipmentInventoryItem> DegroupChests(ArrayList chestsList)
        {
            List<EquipmentInventoryItem> returnList = SFSObjectWrapper<EquipmentInventoryItem>.CreateFromArray(chestsList);

            List<EquipmentInventoryItem> degroupedInventoryItems = new List<EquipmentInventoryItem>();
            foreach (EquipmentInventoryItem chest in returnList)
            {
                if (chest.RemainingUses > 1)
                {
                    for (int i = 1; i < chest.RemainingUses; i++)
                    {
                        degroupedInventoryItems.Add(chest);
                    }
                }
            }
            returnList.AddRange(degroupedInventoryItems);
            return returnList;
        }

        public void GetChests(Action<List<EquipmentInventoryItem>> onSuccess, Action<string> onError)
        {
            ChestsApiRequest.GetChests(delegate (ArrayList chestsList)
            {

                List<EquipmentInventoryItem> returnList = DegroupChests(chestsList);

                // An item matches a queue when any of its equipment types has that queue's ID. An
                // item with several types therefore lands in several queues, and dequeuing it from
                // one leaves it in the others.
                AllChestsToOpen = new Queue<EquipmentInventoryItem>(returnList.FindAll(delegate (EquipmentInventoryItem c)
                {
                    return c.Item.EquipmentTypesApiRest.FindAll(delegate (EquipmentTypeApiRest e)
                    {
                        return e.Id == GetEquipmentType(EquipmentType.Chest);
                    }).Count > 0;
                }));

                // Level chests are ordered by level in GetLevelUpChests; the other queues keep the
                // order of the expanded list.
                LevelUpChestsToOpen = new Queue<EquipmentInventoryItem>(GetLevelUpChests(returnList));

                PackChestsToOpen = new Queue<EquipmentInventoryItem>(returnList.FindAll(delegate (EquipmentInventoryItem c)
                {
                    return c.Item.EquipmentTypesApiRest.FindAll(delegate (EquipmentTypeApiRest e)
                    {
                        return e.Id == GetEquipmentType(EquipmentType.Pack);
                    }).Count > 0;
                }));

                PackPowerUpsChestsToOpen = new Queue<EquipmentInventoryItem>(returnList.FindAll(delegate (EquipmentInventoryItem c)
                {
                    return c.Item.EquipmentTypesApiRest.FindAll(delegate (EquipmentTypeApiRest e)
                    {
                        return e.Id == GetEquipmentType(EquipmentType.PackPowerUp);
                    }).Count > 0;
                }));

                onSuccess.SafeInvoke(returnList);

            }, delegate (string e)
            {
                onError.SafeInvoke(e);
                PSLog.E(CommonLogCategories.HTTP)(PSLog.Format("Error receiving chests: {0}", e));
            });
        }

        private List<EquipmentInventoryItem> GetLevelUpChests(List<EquipmentInventoryItem> allChests)
        {
            List<EquipmentInventoryItem> levelUpChests = allChests.FindAll(delegate (EquipmentInventoryItem c) {
                return c.Item.EquipmentTypesApiRest.FindAll(delegate (EquipmentTypeApiRest e) {
                    return e.Id == GetEquipmentType(EquipmentType.Level);
                }).Count > 0;
            });

            // Sorts ascending by GetLevel, so the lowest level is dequeued first. List.Sort is not
            // stable, so entries with equal levels may come out in any order.
            levelUpChests.Sort(delegate (EquipmentInventoryItem a, EquipmentInventoryItem b) {
                return a.GetLevel().CompareTo(b.GetLevel());
            });

            return levelUpChests;
        }

        public Queue<EquipmentInventoryItem> GetChestsQueue(EquipmentType equipmentType)
        {
            switch (equipmentType)
            {
                case EquipmentType.Pack:
                    return PackChestsToOpen;
                case EquipmentType.PackPowerUp:
                    return PackPowerUpsChestsToOpen;
                case EquipmentType.Level:
                    return LevelUpChestsToOpen;
                default:
                    return AllChestsToOpen;
            }
        }

        /// <summary>
        /// Takes at most one entry off the queue and returns its Id as a single-element list, or an
        /// empty list when the queue is empty.
        /// </summary>
        private List<string> OpenOneChest(EquipmentType equipmentType)
        {
            Queue<EquipmentInventoryItem> queue = GetChestsQueue(equipmentType);
            if (queue.Count > 0)
            {
                EquipmentInventoryItem item = queue.Dequeue();
                List<string> returnList = new List<string>();
                returnList.Add(item.Id.ToString());
                return returnList;
            }
            return new List<string>();
        }

        /// <summary>
        /// Drains the queue completely. Copies of an expanded item repeat its ID, so an item with
        /// three uses yields its ID three times.
        /// </summary>
        private List<string> OpenAllChests(EquipmentType equipmentType)
        {
            List<string> returnList = new List<string>();
            Queue<EquipmentInventoryItem> queue = GetChestsQueue(equipmentType);
            while (queue.Count > 0)
            {
                returnList.Add(StringUtils.ToSafeString(queue.Dequeue().Id));
            }
            return returnList;
        }

        public void OpenChests(EquipmentType equipmentType, bool openAll, Action<List<BenefitWrapper>> onSuccess, Action<string> onError)
        {
            // The selected entries leave the queue here, before the request is sent, and are not
            // put back if the request fails.
            List<string> chestsToOpen = openAll ? OpenAllChests(equipmentType) : OpenOneChest(equipmentType);

            // An empty selection is only logged; the request is still sent with an empty list.
            if (chestsToOpen == null || chestsToOpen.Count == 0)
            {
                PSLog.E(CommonLogCategories.HTTP)(PSLog.Format("There are no chests!"));
            }

            ChestsApiRequest.PostOpenChest(chestsToOpen, delegate (ArrayList array)
            {
                List<BenefitWrapper> returnList = new List<BenefitWrapper>();
                // Each element of the reply is treated as a Hashtable. Its "benefits" list, or an
                // empty list when the key is absent, is converted and appended, so benefits from
                // every opened chest arrive as one flat list.
                foreach (Hashtable hash in array)
                {
                    returnList.AddRange(BenefitWrapper.CreateFromArray(hash.GetList("benefits", new ArrayList())));
                }
                onSuccess.SafeInvoke(returnList);
            }, delegate (string e)
            {
                onError.SafeInvoke(e);
                PSLog.E(CommonLogCategories.HTTP)(PSLog.Format("Error opening chests: {0}", e));
            });
        }
    }
}
