/*
 * Holds one friend's lobby data, filled from one of three sources: a server object keyed by name,
 * a server row array read by RankInfo.Slot position, or a friends-service FriendExtract. Only the
 * FriendExtract path sets showRealName. A friend built from the other two therefore gets its
 * nickname from GetDisplayName until an extract update arrives. CompareWeekPoints gives the sort
 * order for the friends lists.
 */
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using Sfs2X.Entities.Data;

namespace TaldaRio
{
    /// <summary>
    /// One of the player's friends as the lobby lists them (Player.Friends). Built from a friend
    /// object ("id", "nick", "realName", "level", "weekPoints", "online", "server", "room",
    /// "platformId"), a friend row array (RankInfo.Slot positions) or a friends-service entry.
    /// </summary>
    public class Friend
    {
        public Friend(ISFSObject data)
        {
            UpdateFriend(data);
        }

        public Friend(ISFSArray row)
        {
            Nickname = row.GetString((int)RankInfo.Slot.NICK, string.Empty);
            Level = row.GetInt((int)RankInfo.Slot.LEVEL, 0);
            WeekPoints = row.GetLong((int)RankInfo.Slot.POINTS, 0);
            Online = row.GetBool((int)RankInfo.Slot.ONLINE, false);
            // -1 stands for no server here, the same value UpdateFriend(FriendExtract) uses when
            // the extract has none.
            Server = row.GetShort((int)RankInfo.Slot.SERVER, (short)-1);
            TalsavikId = row.GetLong((int)RankInfo.Slot.ID, 0);
            PlatformId = row.GetLong((int)RankInfo.Slot.PLATFORM_ID, 0);
            Room = row.GetString((int)RankInfo.Slot.ROOM, null);
            RealName = row.GetString((int)RankInfo.Slot.REAL_NAME, null);
        }

        public Friend(FriendExtract extract)
        {
            UpdateFriend(extract);
        }

        public long TalsavikId { get; private set; }
        public long PlatformId { get; private set; }
        public string Nickname { get; private set; }
        public string RealName { get; private set; }
        public int Level { get; private set; }
        public long WeekPoints { get; private set; }
        public bool Online { get; set; }
        public short Server { get; private set; }
        public string Room { get; private set; }
        private bool showRealName;

        public void UpdateFriend(ISFSObject data)
        {
            // Each read passes the property's current value as the fallback; straight from the
            // constructor these are still 0, null and false.
            TalsavikId = data.GetLong("id", TalsavikId);
            Nickname = data.GetString("nick", Nickname);
            RealName = data.GetString("realName", RealName);
            Level = data.GetInt("level", Level);
            WeekPoints = data.GetLong("weekPoints", WeekPoints);
            Online = data.GetBool("online", Online);
            Server = data.GetShort("server", Server);
            Room = data.GetString("room", Room);
            PlatformId = data.GetLong("platformId", PlatformId);
        }

        public void UpdateFriend(FriendExtract extract)
        {
            var user = extract.Relationship != null ? extract.Relationship.Friend : null;
            // Identity fields change only when the relationship names a friend. WeekPoints, Room
            // and PlatformId are never touched by this overload.
            if (user != null)
            {
                TalsavikId = user.Id;
                Nickname = user.Nickname;
                RealName = user.RealName;
            }
            showRealName = extract.Relationship != null && extract.Relationship.ShouldShowRealName();
            Level = extract.Level;
            // Any video game with Id 0 or more counts as online; no game, or a negative Id, means
            // offline.
            Online = extract.VideoGame != null && extract.VideoGame.Id >= 0;
            Server = extract.Server != null ? extract.Server.Id : (short)-1;
        }

        public bool ShouldShowRealName()
        {
            return showRealName;
        }

        public string GetDisplayName()
        {
            // Example: with showRealName true but RealName empty, Nickname is used instead; if
            // that is empty too, the placeholder is shown.
            string name = ShouldShowRealName() && !string.IsNullOrEmpty(RealName) ? RealName : Nickname;
            return string.IsNullOrEmpty(name) ? FriendListManager.PLACEHOLDER_NAME : name;
        }

        /// <summary>
        /// Orders by week points, highest first.
        /// </summary>
        public int CompareWeekPoints(Friend other)
        {
            // The arguments are reversed to sort highest first. With this at 50 and other at 80,
            // the call is 80.CompareTo(50), which is positive, so this sorts after other.
            return other.WeekPoints.CompareTo(WeekPoints);
        }
    }
}
