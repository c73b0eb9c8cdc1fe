/*
 * Wraps the game status the server sends for a bingo round: play flags, bought and remaining card
 * buffers, prizes, gift count, lucky ball, auto-buy settings and winners. The card buffers are
 * flat byte arrays, and the card ids are taken from fixed-size blocks inside them.
 */
using System.Linq;
using System.Collections.Generic;

using TaldaRio;
using TaldaRio.Extensions;

using Sfs2X.Entities.Data;

public class BingoStatus : SFSObjectWrapper<BingoStatus>
{
	public const int BYTES_PER_CARD = 4 * 4;
	public BingoStatus(object obj) : base(obj)
	{
	}
	
#region "Shortcuts for variables"
	/// <summary>
	/// Checks for the same "p" key that IsPlayerPlaying reads as a bool.
	/// </summary>
	public bool HasParams			{ get { return ContainsKey("p"); } }
	public bool IsGamePlaying		{ get { return GetBool("u", false); } }
	public bool IsPlayerPlaying		{ get { return GetBool("p", false); } }
	public bool HasBallPrizes		{ get { return ContainsKey("bp"); } }
	public bool HasPrizes			{ get { return ContainsKey("pzl"); } }
	public bool HasWinners			{ get { return ContainsKey("wn"); } }
	public int  FreeCardsAmount		{ get { return GetInt("freeCardsAmount", 0); } }
#endregion
	public long GetTimeInit()		{ return GetLong("tI", 0); }
	public long getTimeServer()     { return GetLong("ts", 0); }

	public int[] GetPurchasedCardsIds()
	{
		var buffer = GetPurchasedCards();
		return this.GetCardsIds(buffer);

	}

	public int[] GetRemainingCardsIds()
	{
		var buffer = GetRemainingCards();
		return this.GetCardsIds(buffer);
	}

	/// <summary>
	/// Takes the first byte of each 16-byte card block as its id; e.g. 40 bytes give 2 ids, from
	/// bytes 0 and 16, and the last 8 bytes are ignored. Ids range from 0 to 255.
	/// </summary>
	private int[] GetCardsIds(byte[] cards)
	{
		var nCards	= cards.Length / BYTES_PER_CARD;
		var ids		= new int[nCards];

		for(int i = 0; i < nCards; ++i)
		{ ids[i] = cards[i * BYTES_PER_CARD]; }
		return ids;
	}

	public byte[] GetPurchasedCards()		{ return GetByteArray("c", new byte[0]); }
	public byte[] GetRemainingCards()		{ return GetByteArray("cl", new byte[0]); }
	public int  GetRemainingGifts()			{ return GetInt("gc", 0); }
	public int[] GetBallPrizes()			{ return GetIntArray("bp", new int[0]); }
	public long[] GetPrizes()				{ return GetLongArray("pzl", new long[0]); }

	/// <summary>
	/// Returns null rather than a number when the key is absent.
	/// </summary>
	public int? GetLuckyBall()				{ return GetInt("luckyBall", null); }

	public bool GetAutoBuyConfig(ref int games, ref int cards)
	{
		ISFSObject autoBuyData	= GetObject("autoBuyData") as ISFSObject;

		if (autoBuyData != null)
		{
			games	= autoBuyData.GetInt("games", 0);
			cards	= autoBuyData.GetInt("cards", 0);
			return true;
		}

		return false;
	}

	public List<BingoWinners> GetWinners(BingoGameClient.BingoGameMode roomType)
	{
		var winners = new List<BingoWinners>();

		// When "wn" is absent the list comes back empty; null entries in the array stay in the
		// list as null.
		var winData = GetCollection("wn", null);
		if (winData != null) // If present, use it
		{
			winners.AddRange(winData.Cast<ISFSObject>().Select((winner) => winner == null
				? null : new BingoWinners(winner, roomType)));
		}

		return winners;
	}
}
