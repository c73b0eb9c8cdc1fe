/*
 * Wraps server SFS objects that describe a 75-ball bingo card and its slots. Most values are read
 * from the wrapped object on each property access. Called, Bingo, DoubleBingo and JackpotBingo,
 * and a slot's Marked and Type, are read once in the constructor. Called and Bingo can then change
 * through CalledBingo, and Marked is a public field. UpdateObject rebuilds the slot list and the
 * pattern id arrays.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace TaldaRio.Bingo
{
    public class Bingo75Card75 : SFSObjectWrapper<Bingo75Card75>
    {
        public List<Bingo75CardSlot75> Slots { get; private set; }
        public string[] PatternsUIDs { get; private set; }
        public string[] PatternsDoubleBingoUIDs { get; private set; }
        public string[] PatternsJackpotUIDs { get; private set; }

        public bool Called { get; private set; }
        public int PrizeMultiplier { get { return GetInt("prizeMultiplier", 0); } }
        public bool Bingo { get; private set; }
        public int Bingos { get { return GetInt("bingos", 0); } }
        public int MaxBingos { get { return GetInt("maxBingos", 0); } }
        public bool DoubleBingo { get; private set; }
        public bool JackpotBingo { get; private set; }
        public bool Active { get { return GetBool("active", false); } }
        public string PowerUpUID { get { return GetString("powerUpUID", string.Empty); } }

        public long LastChange { get { return GetLong("lastChange", 0); } }
        public long LastChangeOfNumbers { get { return GetLong("lastChangeOfNumbers", 0); } }

        public Bingo75Card75(object obj)
            : base(obj)
        {
            Called = GetBool("called", false);
            Bingo = GetBool("bingo", false);
            DoubleBingo = GetBool("doubleBingo", false);
            JackpotBingo = GetBool("jackpotBingo", false);
        }

        public override void UpdateObject()
        {
            base.UpdateObject();

            // Missing keys fall back to an empty SFSArray and empty string arrays, so these
            // properties are non-null once UpdateObject has run.
            Slots = CreateFromArray<Bingo75CardSlot75>(GetCollection("slots", new SFSArray()));
            PatternsUIDs = GetStringArray("patternsUIDs", new string[0]);
            PatternsDoubleBingoUIDs = GetStringArray("patternsDoubleBingoUIDs", new string[0]);
            PatternsJackpotUIDs = GetStringArray("patternsJackpotUIDs", new string[0]);
        }

        public void CalledBingo(bool called)
        {
            // Sets both flags to the same value, overwriting what the constructor read from the
            // server.
            Called = Bingo = (called);
        }
    }

    public class Bingo75CardSlot75 : SFSObjectWrapper<Bingo75CardSlot75>
    {
        public bool Marked;

        public int Number { get { return GetInt("number", 0); } }
        public SlotType Type { get; private set; }
        public string PowerUpUID { get { return GetString("powerUpUID", string.Empty); } }
        public string MarkedByPowerUpUID { get { return GetString("markedByPowerUpUID", string.Empty); } }
        public long PrizeCurrencyAmount { get { return GetLong("prizeCurrencyAmount", 0); } }
        public string PrizeCurrencyType { get { return GetString("prizeCurrencyType", string.Empty); } }

        public Bingo75CardSlot75(object obj)
            : base(obj)
        {
            Marked = GetBool("marked", false);
            Type = GetSlotType(GetString("type", string.Empty));
        }

        public enum SlotType
        {
            Empty,
            Number,
            Wild
        }

        /// <summary>
        /// Matches exact upper-case strings only. Anything else, such as "number" or the empty
        /// default for a missing "type" key, yields Empty.
        /// </summary>
        public SlotType GetSlotType(string type)
        {
            switch (type)
            {
                case "NUMBER":
                    return SlotType.Number;
                case "WILD":
                    return SlotType.Wild;
            }

            return SlotType.Empty;
        }
        
    }
}
