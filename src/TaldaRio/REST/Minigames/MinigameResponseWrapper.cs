/*
 * Turns parsed minigame response content into typed values. AvailableBetsWrapper reads a list of
 * bet and currency pairs into AvailableBetWrapper values, logging and skipping entries it cannot
 * read. AvailableBetWrapper compares by value on bet and currency, so equal pairs match in Equals
 * and in hashing. BenefitWrapper takes a snapshot of a benefit's fields in UpdateObject and
 * derives its value kind and benefit category from strings.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio.REST.Minigames
{
    public class AvailableBetsWrapper
    {
        /// <summary>
        /// Assigned a new list by the constructor, so it is not null after construction.
        /// </summary>
        private List<AvailableBetWrapper> availableBets;

        public AvailableBetsWrapper(ArrayList arrayList)
        {
            InitializeAvailableBets(arrayList);
        }

        public AvailableBetWrapper[] AvailableBets
        {
            get
            {
                // ToArray copies the list on every access, so callers cannot change the stored
                // bets through the returned array.
                return availableBets.ToArray();
            }
        }

        /// <summary>
        /// Each entry must itself be an ArrayList with the bet at index 0 and the currency type
        /// number at index 1. Example: [500, 1] gives bet 500 with CurrencyType value 1.
        /// </summary>
        private void InitializeAvailableBets(ArrayList arrayList)
        {
            availableBets = new List<AvailableBetWrapper>();
            foreach (object value in arrayList)
            {
                ArrayList nestedArrayList = value as ArrayList;
                // An entry that is not an ArrayList is logged as a warning and skipped, and the
                // remaining entries are still read.
                if (nestedArrayList == null)
                {
                    PSLog.W(CommonLogCategories.Minigames, true).Invoke(PSLog.Format("Expecting an array in content of 'availableBets'"));
                    continue;
                }

                try
                {
                    long bet = Convert.ToInt64(nestedArrayList[0]);
                    // The integer is cast straight to CurrencyType, so a number with no named
                    // member still produces a value.
                    MinigameConfigWrapper.CurrencyType currencyType = (MinigameConfigWrapper.CurrencyType)Convert.ToInt32(nestedArrayList[1]);
                    availableBets.Add(new AvailableBetWrapper(bet, currencyType));
                }
                catch (InvalidCastException ice)
                {
                    // An entry that throws InvalidCastException is logged with its JSON form and
                    // skipped.
                    PSLog.W(CommonLogCategories.Minigames, true).Invoke(PSLog.Format("Wrong values in 'availableBets' item: {0}\nException: {1}", nestedArrayList.ToJSONString(), ice.Message));
                    continue;
                }
            }
        }
    }

    public class AvailableBetWrapper
    {
        public AvailableBetWrapper(long bet, MinigameConfigWrapper.CurrencyType currencyType)
        {
            Bet = bet;
            CurrencyType = currencyType;
        }

        public long Bet { get; private set; }
        public MinigameConfigWrapper.CurrencyType CurrencyType { get; private set; }

        public override bool Equals(object obj)
        {
            // obj as AvailableBetWrapper yields null for any other type, so Equals(object) returns
            // false for such objects.
            return (obj != null) && Equals(obj as AvailableBetWrapper);
        }

        public bool Equals(AvailableBetWrapper other)
        {
            return other != null && Bet == other.Bet && CurrencyType == other.CurrencyType;
        }

        public override int GetHashCode()
        {
            // The hash combines both fields with XOR, consistent with Equals: equal pairs always
            // produce equal hashes.
            return Bet.GetHashCode() ^ CurrencyType.GetHashCode();
        }
    }

    public class BenefitWrapper : SFSObjectWrapper<BenefitWrapper>
    {

        public enum BenefitValueType
        {
            /// <summary>
            /// Type never returns Unkown, because its fallback is Integer.
            /// </summary>
            Unkown = -1,
            Graphic,
            Action,
            Integer,
            String,
            Item,
            Double,
        }

        public enum BenefitTypes
        {
            /// <summary>
            /// Derived from Description by BenefitType; any unlisted description gives UNSUPPORTED.
            /// </summary>
            UNSUPPORTED = -1,
            COINS,
            CREDITS,
            POINTS,
            ITEM
        }

        public int Id { get; private set; }
        public string Description { get; private set; }
        public long Value { get; private set; }
        public int IntValue { get; private set; }
        public double DoubleValue { get; private set; }
        public string StringValue { get; private set; }
        public Item Item { get; private set; }
        public string Translation { get; private set; }

        public BenefitWrapper(object obj) : base(obj)
        {
        }

        public BenefitValueType Type
        {
            get
            {
                // "type" is read again on every access rather than cached in UpdateObject.
                string type = GetString("type", string.Empty);
                if (type != null)
                {
                    if (type == "INTEGER")
                    {
                        return BenefitValueType.Integer;
                    }
                    else if (type == "GRAPHIC")
                    {
                        return BenefitValueType.Graphic;
                    }
                    else if (type == "ACTION")
                    {
                        return BenefitValueType.Action;
                    }
                    else if (type == "STRING")
                    {
                        return BenefitValueType.String;
                    }
                    else if (type == "DOUBLE")
                    {
                        return BenefitValueType.Double;
                    }
                    else if (type == "ITEM")
                    {
                        return BenefitValueType.Item;
                    }
                }

                // An unrecognised, empty or null type gives Integer, not Unkown.
                return BenefitValueType.Integer;
            }
        }

        public BenefitTypes BenefitType
        {
            get
            {
                // Uses Description as UpdateObject last set it. Before that, Description is null,
                // which gives UNSUPPORTED; "lobby.points" gives POINTS.
                string s = Description;
                if (s != null)
                {
                    if (s == "lobby.coins")
                    {
                        return BenefitTypes.COINS;
                    }
                    if (s == "lobby.credits")
                    {
                        return BenefitTypes.CREDITS;
                    }
                    if (s == "lobby.points")
                    {
                        return BenefitTypes.POINTS;
                    }
                    if (s == "lobby.item")
                    {
                        return BenefitTypes.ITEM;
                    }
                }

                return BenefitTypes.UNSUPPORTED;
            }
        }

        /// <summary>
        /// Every property here is a snapshot taken by this call, so later changes to the wrapped
        /// data are not seen until UpdateObject runs again. Value falls back to -1; IntValue and
        /// DoubleValue fall back to 0.
        /// </summary>
        public override void UpdateObject()
        {
            base.UpdateObject();
            Id = GetInt("id", -1);
            Description = GetString("description", string.Empty);
            Value = GetLong("value", -1);
            IntValue = GetInt("intVal", 0);
            DoubleValue = GetDouble("doubleVal", 0);
            StringValue = GetString("strVal", string.Empty);
            Item = SFSObjectWrapper<Item>.CreateOrNull(GetObject("item", null));
            Translation = GetString("translation", string.Empty);
        }

        /// <summary>
        /// Changes Value only in this object; the next UpdateObject call reloads it from "value".
        /// </summary>
        public void UpdateValue(long newValue)
        {
            Value = newValue;
        }
    }
}
