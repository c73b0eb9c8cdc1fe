/*
 * Reads a server purchase object: purchase flags, free-card count, remaining gifts, and card ids
 * taken either from an int array or from packed card byte arrays.
 */
using Sfs2X.Entities.Data;
using System;

public class BingoPurchaseInfo : SFSObjectWrapper<BingoPurchaseInfo>
{
    public const int BYTES_PER_CARD = 16;

    public BingoPurchaseInfo(System.Object obj) : base(obj)
    {
    }

    public bool HasPurchased
    {
        get
        {
            return GetBool("purchased");
        }
    }

    public bool HasRemainingGifts
    {
        get
        {
            // Checks only that the "gc" key exists, not its value.
            return ContainsKey("gc");
        }
    }

    public bool HasOnZero
    {
        get
        {
            return GetBool("onzero");
        }
    }

    public int FreeCardsAmount
    {
        get
        {
            return GetInt("freeCardsAmount");
        }
    }

    public Int32[] GetCardIds()
    {
        return GetIntArray("cardId", new Int32[0]);
    }

    public int GetRemainingGifts()
    {
        return GetInt("gc");
    }

    public Int32[] GetPurchasedCardsIds()
    {
        byte[] cards = GetPurchasedCards();
        return GetCardsIds(cards);
    }

    public Int32[] GetRemainingCardsIds()
    {
        byte[] cards = GetRemainingCards();
        return GetCardsIds(cards);
    }

    /// <summary>
    /// Takes the first byte of each 16-byte block as the id; a 40-byte array gives two ids, from
    /// bytes 0 and 16, and the last 8 bytes are dropped.
    /// </summary>
    private Int32[] GetCardsIds(byte[] cards)
    {
        int totalCards = cards.Length / BYTES_PER_CARD;
        Int32[] ids = new Int32[totalCards];
        for (int i = 0; i < totalCards; i++)
        {
            ids[i] = cards[i * BYTES_PER_CARD];
        }
        return ids;
    }

    public byte[] GetPurchasedCards()
    {
        return GetByteArray("c", new byte[0]);
    }

    public byte[] GetRemainingCards()
    {
        return GetByteArray("cl", new byte[0]);
    }
}
