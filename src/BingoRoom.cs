/*
 * Wraps one server-sent bingo room and exposes its fields through typed getters with per-key
 * defaults. UpdateObject derives the state that depends on other sources: validity from the locale
 * table and room settings, the queue, the dynamic room to join, its tournament data and the unlock
 * benefit. Timing, jackpot and super-bingo getters read the "bingo" variable of RoomToJoin, so
 * they fall back to defaults until UpdateObject has set that room. A nested comparer orders rooms,
 * with a chosen room name treated specially.
 */
using System;
using System.Collections.Generic;

using TaldaRio;
using TaldaRio.Extensions;

using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;


using Bingo.Settings;

public class BingoRoom : SFSObjectWrapper<BingoRoom>
{
	public BingoRoom(object obj) : base(obj)
	{
	}
	
#region "Shortcuts for variables"
/// <summary>
/// Lower-cased so that locale keys and settings lookups use one spelling, e.g. "Classic" becomes
/// "classic".
/// </summary>
public string RoomName { get { return GetString("roomName", string.Empty).ToLower(); } }
public string LocalRoomName { get { return Singleton<Locales>.GetInstance().Get(string.Format("Bingo.Room.{0}", RoomName)); } }

public string NameDynRoom { get { return GetRoomDynamicName(); } }

public bool Rookie { get { return GetBool("rookie", false); } }

/// <summary>
/// Reads the same key as GetMaxUsers, but the default here is 30 and the default there is 0; the
/// same holds for Level, PrizeCards, MaxCards and UnlockGlobalUsersCredits against their Get
/// methods.
/// </summary>
public int MaxUsers { get { return GetInt("maxUsers", 30); } }
public int Level { get { return GetInt("level", 1); } }
public int UnlockGlobalUsersCredits { get { return GetInt("unlockGlobalUsersCredits", 1); } }
public int PrizeCards { get { return GetInt("prizeCards", 500); } }
public int MaxCards { get { return GetInt("maxCards", 5); } }
public float MaxCardsDiscount { get { return GetFloat("maxCardsDiscount", 0.0f); } }
public int MaxFreeCards { get { return GetInt("maxFreeCards", 0); } }
public bool RankingEnabled { get { return GetBool("rankingEnabled", false); } }
public string Graphic { get { return GetString("graphic", string.Empty); } }
public string Sticker { get { return GetString("sticker", string.Empty); } }
public bool IsJoinable { get { return GetBool("canJoin", false); } }
public bool IsActive { get; private set; }
public bool IsValid { get; private set; }

public bool IsPlaying { get { return GetBool("playing", false); } }
public bool PlayingOnActiveRound { get { return GetBool("playingOnActiveRound", false); } }

/// <summary>
/// A room counts as dynamic just because the "cdt" key exists; GetCreationTime reads the value of
/// that key.
/// </summary>
public bool IsDynamic { get { return ContainsKey("cdt"); } }
public bool IsFull { get { return GetBool("isFull", false); } }
public long BannedTime { get { return GetLong("banned", 0); } }
public bool IsBanned { get { return BannedTime > 0; } }

public Room RoomToJoin { get; private set; }
public BingoQueue Queue { get; private set; }



public bool MiniLobbyVisible { get { return GetBool("miniLobbyVisible", false); } }
public string PrettyName { get { return GetString("prettyName", string.Empty); } }
public int BoughtCards { get { return GetInt("boughtCards", 0); } }


public BingoTournamentData TournamentData { get; private set; }


public UnlockTypeDefEnum UnlockTypeDef {  get { return this.GetEnumFromStr<UnlockTypeDefEnum>("unlocktypedef", UnlockTypeDefEnum.UNKNOWN); } }

public int Unlockamount { get { return GetInt("unlockamount", 0); } }

public Benefit UnlockBenefit { get; private set; }

public int UnlockValidDays { get { return GetInt("unlockValidDays", 0); } }
public long UnlockDate { get { return GetLong("unlockDate", 0); } }
public bool UnlockDateVisible { get { return GetBool("unlockDateVisible", false); } }

public int UnlockIdItem { get { return GetInt("unlockIdItem", -1); } }
public int UnlockTypeAmountCompleted { get { return GetInt("unlockTypeAmountCompleted", 0); } } 

public string UnlockFilterKey { get { return GetString("unlockFilterKey", string.Empty); } }

#endregion

	public override void UpdateObject()
	{
		base.UpdateObject();
		// Settings are looked up by the lower-cased name, and IsValid needs a match.
		var settings = RoomSettings.GetRoomByName(RoomName);

		// A localized name that contains KEY_NOT_FOUND, or a room absent from the settings, makes
		// the room invalid.
		IsValid = !LocalRoomName.Contains("KEY_NOT_FOUND") && settings != null;
		// The && stops before settings.Enabled whenever IsValid is false, and IsValid is only true
		// when settings is not null.
		IsActive = (GetBool("active", false) && IsValid && settings.Enabled);
		Queue = SFSObjectWrapper<BingoQueue>.CreateOrNull(GetObject("queue", null));
		// RoomToJoin is only assigned when the key is present, so without it the value from an
		// earlier update stays.
		if (ContainsKey("dynRoomToJoin"))
			RoomToJoin = SFSRoom.FromSFSArray(GetCollection("dynRoomToJoin") as SFSArray);

		// This must run after RoomToJoin is set; TournamentData also keeps its earlier value when
		// the variable is absent.
		if (RoomToJoin != null && RoomToJoin.ContainsVariable("tournamentData"))
			TournamentData = SFSObjectWrapper<BingoTournamentData>.CreateOrNull(((Variable)RoomToJoin.GetVariable("tournamentData")).GetSFSObjectValue());
	
		// CreateOrEmpty gives a Benefit object even when "unlockBenefit" is missing, while Queue
		// can be null.
		UnlockBenefit = SFSObjectWrapper<Benefit>.CreateOrEmpty(GetObject("unlockBenefit", null));
	}

	public bool HasMasterBundle()
	{
		return GameBundleHelper.HasMasterBundle(RoomName);
	}

	public AssetBundleManager.MasterBundleConfig GetMasterBundle()
	{
		return GameBundleHelper.GetMasterBundle(RoomName);
	}

	[Obsolete("Use BingoGameClient.BingoGameMode", true)]
	public enum RoomType
	{
		Unknown,
		Bingo,
		Tombola,
		Bingo75
	}

	public enum UnlockTypeDefEnum
	{
		ITEM,
		COINS,
		CREDITS,
		DATE,
		INVITE_FRIENDS,
		LEVEL,
		FILTER,
		UNKNOWN
	}

	public static IComparer<BingoRoom> PreferedSort(string bestRoom)
	{
		return new BingoPreferedSort(bestRoom);
	}

	/// <summary>
	/// Comparer returned by PreferedSort; it keeps the preferred room name passed in and compares
	/// every pair against it.
	/// </summary>
	class BingoPreferedSort : IComparer<BingoRoom>
	{
		string bestRoom;
		public BingoPreferedSort(string bestRoom)
		{
			this.bestRoom = bestRoom;
		}

		public int Compare(BingoRoom x, BingoRoom y)
		{
			// The bestRoom test is inverted with ~ and joined with the GetOrder comparison by |,
			// both as the Comparison type defines those operators; Ord gives the int result.
			return	(~Comparison.Of(x.RoomName == bestRoom, y.RoomName == bestRoom) |
					Comparison.Of(x.GetOrder(), y.GetOrder())).Ord;
		}
	}

	public string GetGraphic(){ return GetString("graphic", string.Empty); }

	/// <summary>
	/// Keeps only the part after the last slash, e.g. "covers/rooms/star.png" gives "star.png"; a
	/// value with no slash is returned whole, and an empty value gives an empty string.
	/// </summary>
	public string GetSticker()
	{
		string sticker	= GetString("sticker", string.Empty);
		string[] split	= sticker.Split('/');
		return split.Length > 0 ? split[split.Length - 1] : string.Empty;
	}
	
	public string GetSpecialRoomCover()
	{
		string specialRoomCover	= GetString("specialRoomCover", string.Empty);
		string[] split			= specialRoomCover.Split('/');
		return split.Length > 0 ? split[split.Length - 1] : string.Empty;
	}
	
	public bool IsRoomSpecial()
	{
		return GetBool("special", false);
	}

	public int GetNumUsers(){ return GetInt("numUsers", 0); }
	public int GetMaxUsers(){ return GetInt("maxUsers", 0); }
	public int GetLevel(){ return GetInt("level", 0); }
	public int GetUnlockGlobalUsersCredits(){ return GetInt("unlockGlobalUsersCredits", 0); }
	public int GetPriceCards(){ return GetInt("prizeCards", 0); }
	public int GetMaxCards(){ return GetInt("maxCards", 0); }
	
	public long GetJackpot(){ return GetLong("jackpotl", 0); }
	public long GetCreationTime(){ return GetLong("cdt", 0); }
	public int  GetOrder(){ return GetInt("or", 0); }

	/// <summary>
	/// The ref arguments are written only when "achievements" holds exactly two longs, achieved
	/// then available; in every other case they keep the caller's values and false is returned.
	/// </summary>
	public bool GetAchievements(ref long achieved, ref long available)
	{
		long[] data = GetLongArray("achievements", null) ?? new long[0];

		if (data.Length == 2)
		{
			achieved = data[0];
			available = data[1];
			return true;
		}

		return false;
	}
	

	/// <summary>
	/// Reads the nested object under "b"; when it is missing, games and cards are left unchanged
	/// and false is returned.
	/// </summary>
	public bool GetAutoBuyConfig(ref int games, ref int cards)
	{
		ISFSObject autoBuyData	= GetObject("b") as ISFSObject;

		if (autoBuyData != null)
		{
			games	= autoBuyData.GetInt("games", 0);
			cards	= autoBuyData.GetInt("cards", 0);
			return true;
		}

		return false;
	}

	public string GetRoomTypeLabel()		{ return GetString("type", string.Empty); }

	public BingoGameClient.BingoGameMode GetRoomType()
	{
		return GetRoomType(GetString("type", string.Empty));
	}

	/// <summary>
	/// Matching ignores case, so "Bingo75" gives BINGO75; any other string, including an empty one,
	/// gives NONE.
	/// </summary>
	public static BingoGameClient.BingoGameMode GetRoomType(string type)
	{
		switch (type.ToLowerInvariant())
		{
		case "bingo":		return BingoGameClient.BingoGameMode.BINGO;
		case "tombola":		return BingoGameClient.BingoGameMode.TOMBOLA;
		case "bingo75":		return BingoGameClient.BingoGameMode.BINGO75;
		default:			return BingoGameClient.BingoGameMode.NONE;
		}
	}

	public bool HasNominations() { return GetBool("nominations", false); }
	public int GetNominationsCost() { return GetInt("nominationsCost", 0); }
	public int GetNominationsDuration() { return GetInt("nominationsDuration", 60); }

	public ISFSObject GetBingoRoomVariable()
	{
		// Gives null both when no room to join exists and when that room has no "bingo" variable;
		// the getters below turn this null into their defaults.
		return (RoomToJoin == null || RoomToJoin.GetVariable("bingo") == null) ? null : ((Variable)RoomToJoin.GetVariable("bingo")).GetSFSObjectValue();
	}

	public long GetSuperBingoJackpot()
	{
		ISFSObject bingoRoomVariable = GetBingoRoomVariable();
		return bingoRoomVariable == null ? 0 : bingoRoomVariable.GetLong("superBingoJackpot", 0);
	}
	
	public long GetSuperBingoBall()
	{
		ISFSObject bingoRoomVariable = GetBingoRoomVariable();
		return bingoRoomVariable == null ? 0 : bingoRoomVariable.GetLong("superBingoBall", 0);
	}

	/// <summary>
	/// Like its neighbours, this returns the default when the variable is null.
	/// </summary>
	public int GetSuperBingoHotBall()
	{
		ISFSObject roomVariable = GetBingoRoomVariable();
		// Returns -1 both when no bingo variable exists and when the key is missing, while the
		// jackpot and ball getters return 0.
		return roomVariable == null ? -1 : roomVariable.GetInt("superBingoHotBall", -1);
	}
	
	public long GetRoomTimeLeftToStart()
	{
		var roomVariable = GetBingoRoomVariable();
		var hasStarted	= roomVariable != null && roomVariable.GetBool("s", false);
		var timeInit	= GetRoomTimeInit();
		var duration	= GetRoomDurationStore();
		var gameDuration = GetRoomDurationGame();
		// Sums the init time, the store duration, the game duration (added only once the "s" flag
		// is true) and the client time offset; e.g. tI 1000, dS 30, dG 120 and started gives 1150
		// plus the offset, or 1030 plus the offset when not started.
		return timeInit + (duration + (hasStarted ? gameDuration : 0)) + PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.TimeOffset; 
	}

	public long GetRoomTimeInit()
	{
		var roomVariable = GetBingoRoomVariable();
		// Each of these three getters returns 0 when the bingo variable or its key is missing, so
		// an unknown start time makes the sum above rely on the offset alone.
		return roomVariable == null || !roomVariable.ContainsKey("tI") ? 0 : roomVariable.GetLong("tI", 0); 
	}

	public int GetRoomDurationStore()
	{
		var roomVariable = GetBingoRoomVariable();
		return roomVariable == null || !roomVariable.ContainsKey("dS") ? 0 : roomVariable.GetInt("dS", 0); 
	}

	public int GetRoomDurationGame()
	{
		var roomVariable = GetBingoRoomVariable();
		return roomVariable == null || !roomVariable.ContainsKey("dG") ? 0 : roomVariable.GetInt("dG", 0); 
	}

	public string GetRoomDynamicName()
	{
		// RoomToJoin has to be set by UpdateObject from "dynRoomToJoin" before this and
		// NameDynRoom are read.
		return RoomToJoin.Name;
	}

	public float GetRoomMaxCardsDiscount()
	{
		return GetFloat("maxCardsDiscount", 0.0f);
	}

}
