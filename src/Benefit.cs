/*
 * Wraps a server data object that describes a reward or perk. UpdateObject turns its numeric type
 * code and dotted description string into enums. GetValue then reads the payload from a key chosen
 * by that type and caches it. The typed properties, color helpers and predicates all build on the
 * parsed Description and the cached payload, so UpdateObject must have run before any of them are
 * used.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Protocol.Serialization;
using UnityEngine;

public class Benefit : SFSObjectWrapper<Benefit>
{
	public enum BenefitTypeEnum
	{
		Unkown = -1,
		Graphic,
		Action,
		Int,
		String,
		Item,
		Double
	}

	public enum BenefitDesc
	{
		Unkown = -1,
		LobbyBadge,
		LobbyMultiplicator,
		LobbyMultiplicatorCoins,
		LobbyMultiplicatorCredits,
		LobbyCoins,
		LobbyCredits,
		LobbyPoints,
		LobbyItem,
		LobbyChatPrivate,
		LobbyChatEmoticons,
		LobbyChatColor,
		ParchisPawnColor,
		ParchisPawnType,
		ParchisKillType,
		LobbyAvatar,
		LobbyDauber
	}

	/// <summary>
	/// Cached payload from GetValue. Null means it has not been read yet, so a payload that reads
	/// as null, such as an Action benefit, is read again on every call.
	/// </summary>
	private object value;

	/// <summary>
	/// Swaps some trimmed hex colors for other hex colors, used only for pawn-color benefits.
	/// </summary>
	public static Dictionary<string, string> PawnColorLUT = new Dictionary<string, string>
	{
		{ "F5DE00", "FFCC00" },
		{ "0055FF", "008AD5" },
		{ "DD331C", "EF3518" },
		{ "00A81E", "00BA41" },
	};

	public BenefitTypeEnum BenefitType { get; private set; }

	public BenefitDesc Description { get; private set; }

	public string DescriptionRaw { get { return GetString("de"); } }

	public Benefit(object obj)
		: base(obj)
	{
	}

	public override void UpdateObject()
	{
		base.UpdateObject();

		// A missing "t" gives -1, which is Unkown. Any other unlisted number casts to an enum
		// value with no name.
		BenefitType = (BenefitTypeEnum)GetInt("t", -1);
		Description = BenefitDesc.Unkown;

		// Matching is case-insensitive, so "Lobby.Coins" becomes LobbyCoins. Unmatched strings
		// leave Description as Unkown.
		switch (DescriptionRaw.ToLowerInvariant())
		{
			case "lobby.badge":
				Description = BenefitDesc.LobbyBadge;
				break;

			case "lobby.multiplicator":
				Description = BenefitDesc.LobbyMultiplicator;
				break;

			case "lobby.multiplicator.coins":
				Description = BenefitDesc.LobbyMultiplicatorCoins;
				break;

			case "lobby.multiplicator.credits":
				Description = BenefitDesc.LobbyMultiplicatorCredits;
				break;

			case "lobby.coins":
				Description = BenefitDesc.LobbyCoins;
				break;

			case "lobby.credits":
				Description = BenefitDesc.LobbyCredits;
				break;

			case "lobby.points":
				Description = BenefitDesc.LobbyPoints;
				break;

			case "lobby.item":
				Description = BenefitDesc.LobbyItem;
				break;

			case "lobby.chat.private":
				Description = BenefitDesc.LobbyChatPrivate;
				break;

			case "lobby.chat.emoticons":
				Description = BenefitDesc.LobbyChatEmoticons;
				break;

			case "lobby.chat.color":
				Description = BenefitDesc.LobbyChatColor;
				break;

			case "parchis.pawncolor":
				Description = BenefitDesc.ParchisPawnColor;
				break;

			case "parchis.pawntype":
				Description = BenefitDesc.ParchisPawnType;
				break;

			case "parchis.killtype":
				Description = BenefitDesc.ParchisKillType;
				break;

			case "lobby.avatar":
				Description = BenefitDesc.LobbyAvatar;
				break;

			case "lobby.dauber":
				Description = BenefitDesc.LobbyDauber;
				break;
		}
	}

	public object GetValue()
	{
		if (value == null)
		{
			// Each type reads its own key. Action has no case, so its value stays null.
			switch (BenefitType)
			{
				case BenefitTypeEnum.Double:
					value = GetDouble("d");
					break;

				case BenefitTypeEnum.Int:
					value = GetInt("int");
					break;

				case BenefitTypeEnum.String:
					value = GetString("str");
					break;

				case BenefitTypeEnum.Graphic:
					value = GetString("g");
					break;

				case BenefitTypeEnum.Item:
					// ItemValue recovers this object with an "as" cast, and gets null if the
					// object is not an Item.
					value = SFSObjectWrapper<Item>.CreateOrNull(GetObject("item"));
					break;
			}
		}

		return value;
	}

	/// <summary>
	/// Convert gives 0 for a null payload. A String payload is parsed, and this throws if the text
	/// is not numeric.
	/// </summary>
	public double DoubleValue { get { return Convert.ToDouble(GetValue()); } }

	public int IntValue { get { return Convert.ToInt32(GetValue()); } }

	/// <summary>
	/// Convert.ToString returns an empty string for a null payload, never null.
	/// </summary>
	public string StringValue { get { return Convert.ToString(GetValue()); } }

	public string GraphicValue { get { return Convert.ToString(GetValue()); } }

	public Item ItemValue { get { return GetValue() as Item; } }

	public Color GetParchisPawnColor(Color defaultColor)
	{
		var hex = StringValue.TrimHexColor();
		// The lookup table is consulted only for pawn-color benefits. Any other description, or a
		// hex not in the table, uses the trimmed hex directly.
		if (Description == BenefitDesc.ParchisPawnColor && PawnColorLUT.ContainsKey(hex))
			return PawnColorLUT[hex].HexToColor((Color32)defaultColor);

		return hex.HexToColor((Color32)defaultColor);
	}

	public Color GetColorValue(Color defaultColor)
	{
		// Unlike GetParchisPawnColor, this passes the untrimmed string to the HTML-style parser.
		return StringValue.HexToColorHTML((Color32)defaultColor);
	}

	public int GetId()
	{
		// Every typed benefit reads "id". Action and unknown types return -1.
		switch (BenefitType)
		{
			case BenefitTypeEnum.Graphic:
			case BenefitTypeEnum.Int:
			case BenefitTypeEnum.String:
			case BenefitTypeEnum.Item:
			case BenefitTypeEnum.Double:
				return GetInt("id");
		}

		return -1;
	}

	public bool IsCoins()
	{
		return Description == BenefitDesc.LobbyCoins;
	}

	public bool IsCredits()
	{
		return Description == BenefitDesc.LobbyCredits;
	}

	public bool IsPoints()
	{
		return Description == BenefitDesc.LobbyPoints;
	}

	public bool IsItem()
	{
		// This also requires a non-null item, so callers such as IsGiftcard can dereference
		// ItemValue without a check.
		return Description == BenefitDesc.LobbyItem && ItemValue != null;
	}

	public bool IsChatColor()
	{
		return Description == BenefitDesc.LobbyChatColor;
	}

	public bool IsMultiplicator()
	{
		return Description == BenefitDesc.LobbyMultiplicator;
	}

	public bool IsMultiplicatorCoins()
	{
		return Description == BenefitDesc.LobbyMultiplicatorCoins;
	}

	public bool IsMultiplicatorCredits()
	{
		return Description == BenefitDesc.LobbyMultiplicatorCredits;
	}

	public bool IsGiftcard()
	{
		if (IsItem())
			return Array.FindIndex(ItemValue.EquipmentTypes, str => str.StartsWith("giftcard")) != -1;

		return false;
	}

	public string GetLocalText()
	{
		if (IsItem())
			return ItemValue.Description;

		// Benefits that are not items take their text from "tr", and get null when it is absent.
		return GetString("tr", null);
	}

	public string GetLocalTitleText()
	{
		if (IsItem())
			return ItemValue.Title;

		return null;
	}

	public int GetItemAmount()
	{
		return GetInt("itemAmount");
	}

	public override string ToString()
	{
		// A coins benefit holding 500 prints as "[LobbyCoins] - [500]".
		return "[" + Description + "] - [" + GetValue() + "]";
	}
}
