/*
 * Fetches collection status from the collections API, collects collection rewards, and wraps each
 * raw result into a model. After a successful response, it stores in UserCollectionsSettings
 * whether each collection has a pending prize. Only then does it hand the model to the caller. On
 * failure, the caller's error callback runs first and the message is logged to the HTTP category
 * afterwards.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Model.Collection;
using TaldaRio.Settings;
using UnityEngine;
using CollectionGroupListProvider = TaldaRio.Model.Collection.CollectionGroupListProvider;
using CollectionListProvider = TaldaRio.Model.Collection.CollectionListProvider;

namespace TaldaRio
{
    public class CollectionsManager : PersistentEventManager<CollectionsManager>
    {
        /// <summary>
        /// Requests the status of all collection groups. On success, the prize flag of every
        /// collection in every group is stored before onSuccess receives the
        /// CollectionGroupsStatus.
        /// </summary>
        public static void RequestAllCollections(Action<CollectionGroupsStatus> onSuccess = null, Action<string> onError = null)
        {
            CollectionsApiRequest.GetCollectionsStatus(result =>
                {
                    var collections = SFSObjectWrapper<CollectionGroupsStatus>.CreateOrNull(result);
                    UpdateCollectionsRewardsSettings(collections.Groups);
                    onSuccess.SafeInvoke(collections);
                },
                e =>
                {
                    onError.SafeInvoke(e);
                    PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error receiving collections: {0}", e));
                }
            );
        }

        /// <summary>
        /// Uses the same status endpoint as RequestAllCollections but passes collectionUID, and
        /// wraps the result as a single CollectionStatus instead of a set of groups.
        /// </summary>
        public static void RequestCollection(string collectionUID, Action<CollectionStatus> onSuccess = null, Action<string> onError = null)
        {
            CollectionsApiRequest.GetCollectionsStatus(
                result =>
                {
                    var collection = SFSObjectWrapper<CollectionStatus>.CreateOrNull(result);
                    UpdateCollectionRewardsSettings(collection.Collection);
                    onSuccess.SafeInvoke(collection);
                },
                e =>
                {
                    onError.SafeInvoke(e);
                    PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error receiving collection {0} : {1}", collectionUID, e));
                },
                collectionUID);
        }

        /// <summary>
        /// Posts a prize collection for collectionUid, with an optional type that defaults to null.
        /// The returned CollectionStatus refreshes that collection's stored prize flag before the
        /// caller sees it.
        /// </summary>
        public static void CollectCollectionReward(string collectionUid, string type = null, Action<CollectionStatus> onSuccess = null, Action<string> onError = null)
        {
            CollectionsApiRequest.PostCollectionCollectPrize(
                result =>
                {
                    var collectionStatus = SFSObjectWrapper<CollectionStatus>.CreateOrNull(result);
                    UpdateCollectionRewardsSettings(collectionStatus.Collection);
                    onSuccess.SafeInvoke(collectionStatus);
                },
                e =>
                {
                    onError.SafeInvoke(e);
                    PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error receiving collection reward: {0}", e));
                },
                collectionUid, type);
        }

        static void UpdateCollectionsRewardsSettings(List<CollectionsGroup> groups)
        {
            groups.ForEach(g => { g.Collections.ForEach(c => { UpdateCollectionRewardsSettings(c); }); });
        }

        /// <summary>
        /// Stores the collection's Uid together with HasPrizeAvailable, which is true when any of
        /// its user summaries is pending to be collected.
        /// </summary>
        static void UpdateCollectionRewardsSettings(Collection collection)
        {
            UserCollectionsSettings.UpdateUserCollection(collection.Uid, collection.HasPrizeAvailable());
        }
    }
}
