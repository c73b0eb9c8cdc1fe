/*
 * Wraps one ball-draw update from the server and reads its fields by short keys from the
 * underlying SFS object. UpdateObject runs the base refresh, then caches the draw time and the
 * next prize. The getters decode the drum, prizes, ranking, winners and per-user achievements on
 * each call, using defaults for absent keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using UnityEngine;
using TaldaRio.Extensions;

public class BingoBall : SFSObjectWrapper<BingoBall>
{
	const string PRIZES_ACHIEVED_KEY = "prizesAchieved";

    public BingoBall(object obj) : base(obj)
    {
    }

	/// <summary>
	/// Set in UpdateObject; a missing "np" value gives Line.
	/// </summary>
	public BingoWinners.Type NextPrize { get; private set; }
    /// <summary>
    /// Only checks that the key exists, not that the list has entries.
    /// </summary>
    public bool HasPrizes { get { return this.ContainsKey("pzl"); } }
    public bool HasWinners { get { return this.ContainsKey("w"); } }
    public long CachedBallTime { get; private set; }

	#region Types

	/// <summary>
	/// One ranking entry: a player id, a nickname and the card bytes taken from the ranking array.
	/// </summary>
	public struct BingoBallRanking
	{
		public BingoBallRanking(long talsavikId, string userNickName, byte[] balls) : this()
		{
			TalsavikId = talsavikId;
			UserNickName = userNickName;
			Balls = balls;
		}

		public long TalsavikId { get; private set; }

		public string UserNickName { get; private set; }

		public byte[] Balls { get; private set; }

		public override string ToString()
		{
			return string.Format("<id: {0} player: {1} balls [{2}]: {3}>", 
			                     TalsavikId,
			                     UserNickName,
			                     Balls.Length,
			                     Balls.ToString());
		}
	}

	#endregion

	public override void UpdateObject()
	{
		base.UpdateObject();
		CachedBallTime = this.GetTimeBall();
		NextPrize = this.GetEnum<BingoWinners.Type>("np", BingoWinners.Type.Line);
    }

    #region Getters

    // Available fields
    // d - drum (byte[])
    // t - ball time (long)
    // np - next prize (int)
    // wn - winners, the original value is a SFSArray containing SFSArrays with values:
    //      talsavikId as Long
    //      nickname    as String
    //      prizeId     as Integer
    //      timeMs      as Long
    //      cash        as Long
    // w - winners count (active ones)
    // pzl - Prizes [line, bingo], the order CANNOT be changed!
    // prp - [Deprecated] Prize amount per player

    public byte [] GetDrum() { return this.GetByteArray("d", new byte[0]); }
    /// <summary>
    /// The current ball is the last value in the drum; an empty drum returns 0.
    /// </summary>
    public byte GetCurrentDrum() { byte[] drum = this.GetDrum(); return drum.Length > 0 ? drum[drum.Length - 1] : (byte)0; }
    // the millisecond when this ball was drawn
    public long GetTimeBall() { return this.GetLong("t", 0); }
    // the millisecond when the server got this object
    public long GetTimeServer() { return this.GetLong("ts", 0); }
    public long[] GetPrizes() { return this.GetLongArray( "pzl", new long[0] ); }
    /// <summary>
    /// Needs both the "r" array and the "rid" ids, otherwise it returns an empty array. The ids set
    /// the count, and "r" holds a pair per player: entry 2i is the nickname and 2i+1 the card
    /// bytes, so the third player reads indices 4 and 5. A missing card gives an empty byte array.
    /// </summary>
    public BingoBallRanking[] GetRanking()
	{
		var rankingArray = this.GetCollection( "r", null ) as ISFSArray;
		if( rankingArray == null )
		{
			return new BingoBallRanking[0];
		}
		else
		{
			var ids = this.GetLongArray( "rid", null );
			if( ids == null )
			{
				return new BingoBallRanking[0];
			}
			else
			{
				var res = new BingoBallRanking[ids.Length];

				for( int i = 0; i < ids.Length; i++ )
				{
					int index = i * 2;
					var card = rankingArray.GetByteArray( index + 1, null );

					res[i] = new BingoBallRanking( ids[i], 
					              rankingArray.GetString( index, "" ), 
					              card == null ? (new byte[0]) : card.Bytes );
				}

				return res;
			}
		}
	}
    public List<BingoWinners> GetWinners( BingoGameClient.BingoGameMode roomType )
    {
        var winnersList = new List<BingoWinners>();

        var winnersCol = this.GetCollection( "wn", null );
        if( winnersCol != null )
        {
            // A null entry in the collection stays a null element, so callers can find nulls in
            // the returned list.
            winnersList.AddRange( winnersCol.Cast<ISFSObject>().Select( winner => {
                return winner == null ? null : new BingoWinners( winner, roomType );
            } ) );
        }

        return winnersList;
    }
    public UserAchievementsWrapper GetPrizesAchieved(long userId)
    {
    	var achievementsCollection = this.GetCollection(PRIZES_ACHIEVED_KEY, null);
    	if (achievementsCollection == null)
    		return null;

    	// Linear scan that returns the first entry whose IdUser matches; no match, or no
    	// collection, returns null.
    	foreach (var achievement in achievementsCollection)
    	{
    		var userAchievements = new UserAchievementsWrapper(achievement as ISFSObject);
			if (userAchievements.IdUser == userId)
				return userAchievements;
    	}

    	return null;
    }
    	
	public int GetPlayersPurchased()
	{
		return GetInt("playersPurchased", 0);
	}
	#endregion
}
