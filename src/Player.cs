/*
 * Holds the local player's profile: a UserVariables object whose change events are re-raised
 * through this class's own callbacks, a friend list kept sorted, loyalty and status range tables,
 * and birthday and gender fields that yield a segmentation code. Server data reaches UserVariables
 * through the UpdateUservariables, UpdateUserVariables and UpdateBenefits pass-throughs. Friend
 * data arrives through the AddFriends and UpdateFriend overloads, each of which re-sorts the list
 * and then raises OnFriendsUpdated. DisableNotifications and EnableNotifications share a counter,
 * and accumulated values are flushed only when that counter returns to zero.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine;

public class Player
{
    public System.Action OnFriendsUpdated;
    public System.Action<bool> OnUserVariablesUpdated;
    public System.Action OnBenefitsUpdated;
    public System.Action<bool> OnEnableNotifications;

    /// <summary>
    /// Counts DisableNotifications calls not yet matched by EnableNotifications; notifications
    /// count as enabled only at zero.
    /// </summary>
    int notifyVariablesUpdatedMutex;
    
    public long PlatformId;
    public long RegistrationDate;
    public DateTime Birthday;
    public GenderType Gender;

    public enum GenderType
    {
        Undefined = 0,
        Male = 1,
        Female = 2
    }

    public const int UnknownSegmentationCode = 0;

    /// <summary>
    /// UserVariables is assigned only here, so these two event subscriptions last for the object's
    /// lifetime. The lists start empty, so the range and friend members never see null lists.
    /// </summary>
    public Player()
    {
        UserVariables = new UserVariables(UnknownSegmentationCode);
        UserVariables.OnValuesChanged += OnValuesChanged;
        UserVariables.OnBenefitsChanged += OnBenefitsChanged;
        Friends = new List<Friend>();               
        LoyaltyRanges = new List<RangeInfo>();
        StatusRanges = new List<RangeInfo>();
    }

    public UserVariables UserVariables { get; private set; }
    
    public List<Friend> Friends { get; private set; }

    public long Muted { get; private set; }    

    /// <summary>
    /// Any missing piece (no GameClient, no LevelRanges, fewer than two entries) yields false. For
    /// example, with LevelRanges {0, 5}, Level 3 is a rookie and Level 5 is not.
    /// </summary>
    public bool IsRookie
    {
        get
        {
            return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null &&
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.LevelRanges != null &&
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.LevelRanges.Length > 1 &&
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.LevelRanges[1] > UserVariables.Level;
        }
    }

    /// <summary>
    /// Returns null when InRange rejects LoyaltyRangeIndex for the current table, for example
    /// before UpdateRanges has filled it.
    /// </summary>
    public RangeInfo Loyalty
    {
        get
        {
            if (UserVariables != null && LoyaltyRanges.InRange(UserVariables.LoyaltyRangeIndex))
            {
                return LoyaltyRanges[UserVariables.LoyaltyRangeIndex];
            }
            return null;
        }
    }
    public List<RangeInfo> LoyaltyRanges { get; private set; }
    
    public RangeInfo Status
    {
        get
        {
            if (UserVariables != null && StatusRanges.InRange(UserVariables.StatusRangeIndex))
            {
                return StatusRanges[UserVariables.StatusRangeIndex];
            }
            return null;
        }
    }
    public List<RangeInfo> StatusRanges { get; private set; }

    public bool NotifyVariablesUpdated { get { return notifyVariablesUpdatedMutex == 0; } }

    public void DisableNotifications()
    {
        notifyVariablesUpdatedMutex += 1;
    }
    
    public void EnableNotifications(bool force = false, bool animate = true)
    {
        // With force the counter resets to zero. Otherwise it is decremented and clamped at zero,
        // so an unmatched call cannot make it negative. Two Disables followed by one Enable leave
        // 1 and nothing fires; the second Enable reaches 0 and notifies.
        notifyVariablesUpdatedMutex = force ? 0 : Math.Max(0, --notifyVariablesUpdatedMutex);

        if (NotifyVariablesUpdated)
        {
            // Accumulated values are flushed before listeners are told, so handlers of
            // OnUserVariablesUpdated see the flushed state.
            UserVariables.NotifyAccumValues();

            if (OnUserVariablesUpdated != null)
            {
                OnUserVariablesUpdated(animate);
            }
        }
    }

    public int BirthYear => (Birthday == default(DateTime)) ? 0 : Birthday.Year;

    /// <summary>
    /// Whole years come from elapsed days divided by 365 and truncated, so 3650 days gives 10. An
    /// unset Birthday gives 0, which GetSegmentationCode treats as an unknown age.
    /// </summary>
    public int Age => (Birthday == default(DateTime)) ? 0 : (int) ((DateTime.Now - Birthday).TotalDays / 365);

    public string GenderUpper => Gender.ToString().ToUpper();

    /// <summary>
    /// Forwards UserVariables value changes to OnUserVariablesUpdated without consulting the
    /// notification counter.
    /// </summary>
    private void OnValuesChanged(UserVariables vars, bool animate = true)
    {
        if (OnUserVariablesUpdated != null)
        {   
            OnUserVariablesUpdated(animate);
        }
    }
    
    private void OnBenefitsChanged(UserVariables vars)
    {
        if (OnBenefitsUpdated != null)
        {
            OnBenefitsUpdated();
        }
    }
    
    public void UpdateBenefits(ISFSArray benefits)
    {
        UserVariables.UpdateBenefits(benefits);
    }    
    
    public void UpdateUservariables(SFSUser user, List<string> changedVariables)
    {
        UserVariables.UpdateUser(user, changedVariables);
    }

    /// <summary>
    /// Matches DescriptionRaw without regard to case and returns the first hit. Returns null when
    /// Benefits is null or nothing matches.
    /// </summary>
    public Benefit FindBenefit(string description)
    {
        return UserVariables.Benefits == null
            ? null
            : UserVariables.Benefits.Find(b => b.DescriptionRaw.EqualsIgnoreCase(description));
    }
    public Benefit FindBenefit(Benefit.BenefitDesc description)
    {
        return UserVariables.Benefits == null
            ? null
            : UserVariables.Benefits.Find(b => b.Description == description);
    }
    
    public bool HasBenefit(string description)
    {
        return FindBenefit(description) != null;
    }
    
    public bool HasBenefit(Benefit.BenefitDesc description)
    {
        return FindBenefit(description) != null;
    }
    
    public void UpdateUserVariables(ServerCommand command)
    {
        UserVariables.UpdateUser(command);
    }


    public void UpdateRanges(List<RangeInfo> loyaltyRanges, List<RangeInfo> statusRanges)
    {
        LoyaltyRanges.Clear();
        LoyaltyRanges.AddRange(loyaltyRanges);
        
        StatusRanges.Clear();
        StatusRanges.AddRange(statusRanges);
    }

    /// <summary>
    /// Replaces the whole list with the objects under key "f". Unlike the other two overloads, it
    /// does not drop the player's own id.
    /// </summary>
    public void AddFriends(ISFSObject parameters)
    {
        Friends.Clear();
        ISFSArray friendsPresent = parameters.GetSFSArray("f");
        for (int i = 0; i < friendsPresent.Size(); i++)
        {
            Friends.Add(new Friend(friendsPresent.GetSFSObject(i)));
        }

        SortFriends();

        if (OnFriendsUpdated != null)
        {
            OnFriendsUpdated();
        }
    }

    public void AddFriends(ISFSArray friends)
    {
        Friends.Clear();
        for (int i = 0; i < friends.Size(); i++)
        {
            // Element 6 of each inner array carries the id. The entry whose id equals the player's
            // own TalsavikId is skipped, so the player never appears as their own friend.
            long playerid = friends.GetSFSArray(i).GetLong(6);
            if (playerid != UserVariables.TalsavikId)
            {
                Friends.Add(new Friend(friends.GetSFSArray(i)));
            }
        }

        SortFriends();

        if (OnFriendsUpdated != null)
        {
            OnFriendsUpdated();
        }
    }

    public void AddFriends(List<FriendExtract> newFriends)
    {
        Friends.Clear();
        for (int i = 0; i < newFriends.Count; i++)
        {
            long playerid = newFriends[i].Relationship.Friend.Id;
            if (playerid != UserVariables.TalsavikId)
            {
                Friends.Add(new Friend(newFriends[i]));
            }
        }

        SortFriends();

        if (OnFriendsUpdated != null)
        {
            OnFriendsUpdated();
        }
    }

    /// <summary>
    /// Only the first friend with a matching id is updated. An unknown id changes nothing, unlike
    /// the FriendExtract overload, which appends a new friend. The list is still re-sorted and the
    /// event still fires.
    /// </summary>
    public void UpdateFriend(ISFSObject parameters)
    {
        var id = parameters.GetLong("id");
        foreach (Friend friend in Friends)
        {
            if (friend.TalsavikId == id)
            {
                friend.UpdateFriend(parameters);
                break;
            }
        }
        
        SortFriends();

        if (OnFriendsUpdated != null)
        {
            OnFriendsUpdated();
        }
    }

    public void UpdateFriend(FriendExtract friendExtract)
    {
        var id = friendExtract.Relationship.Friend.Id;
        var friendUpdated = false;
        foreach (Friend friend in Friends)
        {
            if (friend.TalsavikId == id)
            {
                friend.UpdateFriend(friendExtract);
                friendUpdated = true;
                break;
            }
        }

        if (!friendUpdated)
        {
            Friends.Add(new Friend(friendExtract));
        }
        
        SortFriends();

        if (OnFriendsUpdated != null)
        {
            OnFriendsUpdated();
        }
    }

    private void SortFriends()
    {
        // The order comes entirely from Friend.CompareWeekPoints. Every friend-changing method
        // calls this before raising OnFriendsUpdated.
        Friends.Sort((x, y) => x.CompareWeekPoints(y));
    }

    /// <summary>
    /// Picks a code from the age band first and then from gender. Age 0 or below matches no band
    /// and falls to the tail: female 22, male 23, otherwise UnknownSegmentationCode. For example,
    /// age 30 and male gives 3, and age 16 with Undefined gender gives 16.
    /// </summary>
    public int GetSegmentationCode()
    {
        // Determine segmentation code based on age
        int age = Age;
        // In every band, any gender other than Male or Female takes that band's third return
        // value.
        GenderType gender = Gender;

        bool isMale = gender == GenderType.Male;
        bool isFemale = gender == GenderType.Female;

        // Age 0-14
        if (age > 0 && age <= 14)
        {
            if (isFemale)
            {
                return 7;
            }
            if (isMale)
            {
                return 5;
            }

            return 15;
        }
        
        // Age 15-17
        if (age >= 15 && age <= 17)
        {
            if (isFemale)
            {
                return 1;
            }
            if (isMale)
            {
                return 4;
            }

            return 16;
        }
        
        // Age 18-24
        if (age >= 18 && age <= 24)
        {
            if (isFemale)
            {
                return 14;
            }
            if (isMale)
            {
                return 11;
            }

            return 17;
        }

        // Age 25-34
        if (age >= 25 && age <= 34)
        {
            if (isFemale)
            {
                return 6;
            }
            if (isMale)
            {
                return 3;
            }

            return 18;
        }
        
        // Age 35-44
        if (age >= 35 && age <= 44)
        {
            if (isFemale)
            {
                return 2;
            }
            if (isMale)
            {
                return 8;
            }

            return 19;
        }
        
        // Age 45-54
        if (age >= 45 && age <= 54)
        {
            if (isFemale)
            {
                return 10;
            }
            if (isMale)
            {
                return 9;
            }

            return 20;
        }        
        
        // Age 55+
        if (age >= 55)
        {
            if (isFemale)
            {
                return 13;
            }
            if (isMale)
            {
                return 12;
            }

            return 21;
        }

        if (isFemale)
        {
            return 22;
        }
        if (isMale)
        {
            return 23;
        }

        return UnknownSegmentationCode;
    }
}
