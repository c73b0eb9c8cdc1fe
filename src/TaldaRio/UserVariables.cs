using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace TaldaRio
{
    /// <summary>
    /// A player's SmartFox user variables: the logged player's (Player.UserVariables) or a room
    /// player's (one per seat). They arrive as SFS user variables or in a "lobby.userVariables"
    /// response, under the same keys:
    ///   "uc"  array: [0] player id (seat player), [1] seat (z), [2] nickname, [3] Talsavik id,
    ///         [4] country, [5] level
    ///   "p"   longs: [0] coins, [1] credits, [2] next level %, [3] user points, [4] points of the
    ///         next level, [5] max coins, [6] week points
    ///   "realName" string; "g" ints: games played, won; "ach" ints: achievements won, total;
    ///   "trophies" int;
    ///   "lr", "sr" ints: loyalty and status range index; "elt" economic log type; "newbie" bool;
    ///   "lives" longs: lives, max lives, infinite lives until (0: none); "ben" array of benefits.
    /// Changes made here (spends, bonuses) are local until the server sends its values.
    /// </summary>
    public class UserVariables
    {
        public Action<UserVariables, bool> OnValuesChanged = delegate { };
        public Action<UserVariables> OnBenefitsChanged = delegate { };

        // Silent changes since the last notification (IncrementCurrency with notify false).
        private long accumCoins;
        private long accumCredits;

        public UserVariables()
            : this(-1)
        {
        }

        /// <summary>
        /// A seat's variables start empty for that seat (player id -1 = nobody sits there).
        /// </summary>
        public UserVariables(int z)
        {
            EmptyUser(z);
        }

        public int PlayerId { get; set; }
        public int Z { get; private set; }
        public long TalsavikId { get; private set; }
        public string NickName { get; private set; }
        public string RealName { get; private set; }
        public string Country { get; private set; }
        public int Level { get; private set; }
        public long Coins { get; private set; }
        public long Credits { get; private set; }
        public long NextLevelPct { get; private set; }
        public long UserPoints { get; private set; }
        public long LevelPointsMax { get; private set; }
        public long MaxCoins { get; private set; }
        public long WeekPoints { get; private set; }
        public int Trophies { get; private set; }
        public int GamesPlayed { get; private set; }
        public int GamesWon { get; private set; }
        public int AchievementsWon { get; private set; }
        public int AchievementsTotal { get; private set; }
        public int LoyaltyRangeIndex { get; private set; }
        public int StatusRangeIndex { get; private set; }
        public string EconomicLogType { get; private set; }
        public bool IsNewbiePlayer { get; private set; }
        public LivesContainer LivesContainer { get; private set; }
        public List<Benefit> Benefits { get; private set; }

        public bool IsLocalPlayer
        {
            get { return TalsavikId != 0 && GameClient.Instance != null && TalsavikId == GameClient.Instance.GetPlayerTalsavikId(); }
        }

        public void EmptyUser(int z = -1)
        {
            PlayerId = -1;
            Z = z;
            TalsavikId = 0;
            NickName = string.Empty;
            RealName = string.Empty;
            Country = string.Empty;
            Level = 0;
            Coins = Credits = NextLevelPct = UserPoints = LevelPointsMax = MaxCoins = WeekPoints = 0;
            Trophies = GamesPlayed = GamesWon = AchievementsWon = AchievementsTotal = 0;
            LoyaltyRangeIndex = StatusRangeIndex = -1;
            EconomicLogType = string.Empty;
            IsNewbiePlayer = false;
            LivesContainer = LivesContainer.Empty;
            Benefits = new List<Benefit>();
            ClearAccumValues();
        }

        /// <summary>
        /// From a "lobby.userVariables" response.
        /// </summary>
        public void UpdateUser(ServerCommand command)
        {
            UpdateUser(command.SmartFoxEvent.Params["params"] as ISFSObject);
        }

        /// <summary>
        /// From the SFS user variables that changed.
        /// </summary>
        public void UpdateUser(SFSUser user, List<string> changedVariables)
        {
            var data = SFSObject.NewInstance();
            foreach (var name in changedVariables)
            {
                UserVariable v = user.GetVariable(name);
                object value = v == null ? null : v.Value;
                if (value is ISFSArray && (name == "p" || name == "lives"))
                {
                    var array = (ISFSArray)value;
                    var longs = new long[array.Size()];
                    for (int i = 0; i < longs.Length; i++)
                        longs[i] = Convert.ToInt64(array.GetElementAt(i));
                    data.PutLongArray(name, longs);
                }
                else if (value is ISFSArray)
                    data.PutSFSArray(name, (ISFSArray)value);
                else if (value is ISFSObject)
                    data.PutSFSObject(name, (ISFSObject)value);
                else if (value is bool)
                    data.PutBool(name, (bool)value);
                else if (value is int)
                    data.PutInt(name, (int)value);
                else if (value is double)
                    data.PutDouble(name, (double)value);
                else if (value is string)
                    data.PutUtfString(name, (string)value);
            }
            UpdateUser(data);
        }

        private void UpdateUser(ISFSObject data)
        {
            if (data == null)
                return;
            if (data.ContainsKey("uc"))
            {
                ISFSArray uc = data.GetSFSArray("uc");
                PlayerId = uc.GetInt(0, PlayerId);
                Z = uc.GetInt(1, Z);
                NickName = uc.GetString(2, NickName);
                TalsavikId = uc.GetLong(3, TalsavikId);
                Country = uc.GetString(4, Country);
                Level = uc.GetInt(5, Level);
            }
            if (data.ContainsKey("p"))
            {
                long[] p = data.GetLongArray("p");
                Coins = At(p, 0, Coins);
                Credits = At(p, 1, Credits);
                NextLevelPct = At(p, 2, NextLevelPct);
                UserPoints = At(p, 3, UserPoints);
                LevelPointsMax = At(p, 4, LevelPointsMax);
                MaxCoins = At(p, 5, MaxCoins);
                WeekPoints = At(p, 6, WeekPoints);
                ClearAccumValues();
            }
            int[] games = data.GetIntArray("g", null);
            if (games != null && games.Length > 1)
            {
                GamesPlayed = games[0];
                GamesWon = games[1];
            }
            int[] achievements = data.GetIntArray("ach", null);
            if (achievements != null && achievements.Length > 1)
            {
                AchievementsWon = achievements[0];
                AchievementsTotal = achievements[1];
            }
            RealName = data.GetString("realName", RealName);
            Trophies = data.GetInt("trophies", Trophies);
            LoyaltyRangeIndex = data.GetInt("lr", LoyaltyRangeIndex);
            StatusRangeIndex = data.GetInt("sr", StatusRangeIndex);
            EconomicLogType = data.GetString("elt", EconomicLogType);
            IsNewbiePlayer = data.GetBool("newbie", IsNewbiePlayer);
            long[] lives = data.GetLongArray("lives", null);
            if (lives != null && lives.Length > 2)
                LivesContainer = new LivesContainer((int)lives[0], (int)lives[1], lives[2] > 0 ? lives[2] : (long?)null, LivesContainer);
            if (data.ContainsKey("ben"))
                UpdateBenefits(data.GetSFSArray("ben"));
            OnValuesChanged(this, true);
        }

        private static long At(long[] values, int index, long defaultValue)
        {
            return values != null && index < values.Length ? values[index] : defaultValue;
        }

        public void UpdateBenefits(ISFSArray benefits)
        {
            Benefits = benefits == null ? new List<Benefit>() : SFSObjectWrapper<Benefit>.CreateFromArray((ICollection)benefits);
            OnBenefitsChanged(this);
        }

        public long GetCurrency(CurrencyType type)
        {
            return type == CurrencyType.Credits ? Credits : Coins;
        }

        public bool HasEnoughCurrency(CurrencyType type, long amount)
        {
            return GetCurrency(type) >= amount;
        }

        /// <summary>
        /// Adds amount (negative to spend) to coins or credits. With notify the listeners hear of it
        /// now; otherwise the change is accumulated until NotifyAccumValues (or dropped from the
        /// pending notification by ClearAccumValues).
        /// </summary>
        public void IncrementCurrency(CurrencyType type, long amount, bool notify)
        {
            if (type == CurrencyType.Credits)
            {
                Credits += amount;
                if (!notify) accumCredits += amount;
            }
            else
            {
                Coins += amount;
                if (!notify) accumCoins += amount;
            }
            if (notify)
                OnValuesChanged(this, true);
        }

        /// <summary>
        /// Spends the amount and calls onSuccess when there is enough, else calls onFail.
        /// </summary>
        public void TrySpendCurrency(CurrencyType type, long amount, Action onSuccess, Action onFail = null)
        {
            if (HasEnoughCurrency(type, amount))
            {
                IncrementCurrency(type, -amount, true);
                if (onSuccess != null) onSuccess();
            }
            else if (onFail != null)
            {
                onFail();
            }
        }

        public void NotifyAccumValues()
        {
            if (accumCoins == 0 && accumCredits == 0)
                return;
            ClearAccumValues();
            OnValuesChanged(this, true);
        }

        public void ClearAccumValues()
        {
            accumCoins = 0;
            accumCredits = 0;
        }

        /// <summary>
        /// Stable group of the player among n test groups (A/B/N tests), from the Talsavik id.
        /// </summary>
        public int GetTestANIndex(int n)
        {
            return n <= 0 ? 0 : (int)(Math.Abs(TalsavikId) % n);
        }

        public bool TestABIsPlayerA()
        {
            return GetTestANIndex(2) == 0;
        }

        public bool TestABIsPlayerB()
        {
            return GetTestANIndex(2) == 1;
        }
    }
}
