/*
 * Wraps one user's achievement data. Each UpdateObject rebuilds the prize list from scratch,
 * wrapping every raw element of the prizes collection, and GetPrizes hands out a fresh array copy
 * of it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bingo;
using Sfs2X.Entities.Data;

public class UserAchievementsWrapper : SFSObjectWrapper<UserAchievementsWrapper> 
{
    private const string ID_USER_KEY = "idUser";
    private const string PRIZES_KEY = "prizes";

    private ICollection<UserAchievementWrapper> prizes;

    public UserAchievementsWrapper(ISFSObject obj) : base(obj) 
    {}

    public long IdUser { get; private set; }

    public override void UpdateObject()
    {
        base.UpdateObject();

        // A new list on each update keeps prizes from piling up across repeated updates.
        prizes = new List<UserAchievementWrapper>();

        IdUser = GetUserId();
        PopulatePrizeCollection();
    }

    private long GetUserId() 
    {
        // An absent id reads as -1.
        return GetLong(ID_USER_KEY, -1);
    }

    private void PopulatePrizeCollection() 
    {
        var rawPrizes = GetCollection(PRIZES_KEY, null);
        // A missing prizes key leaves the list empty rather than null.
        if (rawPrizes == null) 
        {
            return;
        }
        
        foreach (var prize in rawPrizes) 
        {
            this.prizes.Add(new UserAchievementWrapper(prize));
        }
    }

    public UserAchievementWrapper[] GetPrizes() 
    {
        return this.prizes.ToArray();
    }
}
