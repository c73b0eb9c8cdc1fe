/*
 * Persists a list of per-collection progress records, each found by its uid. UpdateUserCollection
 * finds or creates a record and changes it in place. It then marks the group changed, saves the
 * "collections" bucket to the device and asks the definition for a SaveOnly sync. The lookup
 * helpers return 0 or false when no record exists for a uid. Every static member goes through
 * Instance, so the group must be initialized first.
 */
using TaldaRio.Extensions;
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio.Settings
{
	/// <summary>
	/// The settings group creates this event by reflection with (name, group), so the constructor
	/// must keep this signature.
	/// </summary>
	public class UserCollectionsSettingsChangedEvent : BaseSettingsChangedEvent<UserCollectionsSettings>
	{
		public UserCollectionsSettingsChangedEvent(string name, UserCollectionsSettings value) : base(name, value)
		{
		}
	}

	/// <summary>
	/// Settings component containing list of collections that the user has triggered and possibly completed.
	/// </summary>
	[Setting(true, "collections")]
	[Name("collections")]
	[CaseBehaviour(CaseBehaviourType.None)]
	public class UserCollectionsSettings : SettingsGroup<UserCollectionsSettings, UserCollectionsSettingsChangedEvent>
	{
		[HashableField("userCollections", null, "UserCollections")]
		private List<UserCollection> userCollections;

		/// <summary>
		/// Creates an empty list on first read when an instance exists, so the helpers below can
		/// Add without null checks; it returns null only when no group instance exists.
		/// </summary>
		public static List<UserCollection> UserCollections {
			get {
				if(SettingsGroup<UserCollectionsSettings, UserCollectionsSettingsChangedEvent>.Instance != null)
				{
					if (SettingsGroup<UserCollectionsSettings, UserCollectionsSettingsChangedEvent>.Instance.userCollections == null)
					{
						SettingsGroup<UserCollectionsSettings, UserCollectionsSettingsChangedEvent>.Instance.userCollections = new List<UserCollection>();
					}
					return SettingsGroup<UserCollectionsSettings, UserCollectionsSettingsChangedEvent>.Instance.userCollections;
				}
				
				return null;
			}
			// SetProperty compares with Equals, which for a List compares references. Assigning
			// the same list object does nothing, so in-place edits must go through
			// CollectionsSettingsUpdated.
			set {
				SettingsGroup<UserCollectionsSettings, UserCollectionsSettingsChangedEvent>.Instance.SetProperty(
					SettingsGroup<UserCollectionsSettings, UserCollectionsSettingsChangedEvent>.Instance.GetPropertyName((UserCollectionsSettings s) => s.userCollections), ref SettingsGroup<UserCollectionsSettings, UserCollectionsSettingsChangedEvent>.Instance.userCollections, value);
			}
		}
		
		/// <summary>
		/// A negative count, as in the default -1, means only the reward flag changes: a new record
		/// keeps count and LastCheckedDate at 0, and an existing one keeps both. Passing 5 sets the
		/// count to 5 and stamps the current time.
		/// </summary>
		public static void UpdateUserCollection(string collectionUid, bool rewardPending, int numCollectiblesCollected = -1)
		{
			UserCollection userCollection = GetUserCollection(collectionUid);
			
			if (userCollection == null)
			{
				if (numCollectiblesCollected >= 0)
				{
					UserCollections.Add(new UserCollection(collectionUid, numCollectiblesCollected, rewardPending));
				}
				else
				{
					UserCollections.Add(new UserCollection(collectionUid, rewardPending));
				}
			}
			else
			{
				if(numCollectiblesCollected >= 0)
				{
					userCollection.UpdateUserCollection(numCollectiblesCollected, rewardPending);
				}
				else
				{
					userCollection.UpdateRewardPending(rewardPending);
				}
			}
			
			CollectionsSettingsUpdated();
			// Definition.SyncSettings refuses any state but CompleteSync while another sync is
			// running, so this SaveOnly request is logged and dropped in that case.
			SyncSettings();
		}

		public static UserCollection GetUserCollection(string collectionUid)
		{
			// Uses string equality on Uid and returns the first match, or null when no record has
			// that uid.
			return UserCollections.Find((UserCollection u) => u.Uid == collectionUid);
		}
		
		public static int GetNumCollectiblesCollectedChecked(string collectionUid)
		{
			UserCollection userCollection = GetUserCollection(collectionUid);
			
			if (userCollection != null)
			{
				return userCollection.NumCollectiblesCollectedChecked;
			}
			
			return 0;
		}

		public static long GetLastCheckedDate(string collectionUid)
		{
			UserCollection userCollection = GetUserCollection(collectionUid);
			
			if (userCollection != null)
			{
				return userCollection.LastCheckedDate;
			}
			
			return 0;
		}

		public static bool HasRewardPending(string collectionUid)
		{
			UserCollection userCollection = GetUserCollection(collectionUid);
			return userCollection != null && userCollection.HasRewardPending;
		}

		public static void CollectionsSettingsUpdated()
		{
			Instance.NotifyCollectionChanged();
		}

		/// <summary>
		/// Does the same bookkeeping as SetProperty without assigning a field. ChangedProperties is
		/// cleared only when no notification is queued, so edits made before the queued main-thread
		/// callback runs are gathered into one notification.
		/// </summary>
		private void NotifyCollectionChanged()
		{
			if(ShouldNotifyChange())
			{
				IsDirty = true;
				if(!notifyPending)
				{
					ChangedProperties.Clear();
				}
				ChangedProperties.Add(Instance.GetPropertyName((UserCollectionsSettings s) => s.userCollections));
				NotifyPropertyChanged();
				// Saves only the "collections" bucket, and passes updateDirty false so the group
				// and bucket keep their dirty flags for the SaveOnly sync that
				// UpdateUserCollection requests next.
				Definition.SaveDeviceSettings(false, "collections");
			}
		}

		public static void SyncSettings()
		{
			Instance.Definition.SyncSettings(SyncSettingsState.SaveOnly);
		}
	}

	[CaseBehaviour(CaseBehaviourType.None)]
	public class UserCollection : Hashable
	{
		[HashableField("uid", null, "Uid")]
		public string Uid { get; private set; }
	
	
		[HashableField("numCollectiblesCollectedChecked", 0, "NumCollectiblesCollectedChecked")]
		public int NumCollectiblesCollectedChecked { get; private set;}
	
	
		[HashableField("lastCheckedDate", 0, "LastCheckedDate")]
		public long LastCheckedDate { get; private set; }
	
	
		[HashableField("hasRewardPending", false, "HasRewardPending")]
		public bool HasRewardPending { get; private set; }

		public UserCollection(){}

		public UserCollection(Hashtable hash)
		{
			FromHash(hash);
		}

		/// <summary>
		/// Goes through UpdateUserCollection, so the new record gets a LastCheckedDate stamp,
		/// unlike the reward-only constructor below.
		/// </summary>
		public UserCollection(string uid, int numCollectiblesCollectedChecked, bool rewardPending)
		{
			Uid = uid;
			UpdateUserCollection(numCollectiblesCollectedChecked, rewardPending);
		}

		public UserCollection(string uid, bool rewardPending)
		{
			Uid = uid;
			HasRewardPending = rewardPending;
		}

		public void UpdateRewardPending(bool rewardPending)
		{
			HasRewardPending = rewardPending;
		}

		public void UpdateUserCollection(int numCollectiblesCollectedChecked, bool rewardPending)
		{
			NumCollectiblesCollectedChecked = numCollectiblesCollectedChecked;
			HasRewardPending = rewardPending;
			// The timestamp is refreshed on every count update but not on reward-only updates made
			// through UpdateRewardPending.
			LastCheckedDate = TimeUtils.CurrentAdjustedServerTimeMillis();
		}
	}
}
