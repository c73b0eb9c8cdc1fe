/*
 * Read-only view over an unlock-room response object. Each property reads its key on every access,
 * so nothing is cached. Enum strings fall back to UNKNOWN and a missing room name gives an empty
 * string.
 */
using TaldaRio;

namespace Bingo
{
    public class UnlockRoomModel : SFSObjectWrapper<UnlockRoomModel>
    {
        public enum ResultEnum
        {
            UNLOCKED,
            ALREADY_UNLOCKED,
            NOT_UNLOCKED,
            NOT_DEFINED_DATA,
            NOT_SENT_AMOUNT,
            NOT_ENOUGH_USER_CURRENCY,
            UNKNOWN
        }
        /// <summary>
        /// The object is handed to the base wrapper, which every getter below reads from.
        /// </summary>
        public UnlockRoomModel(object obj)
            : base(obj)
        {
        }

        public BingoRoom.UnlockTypeDefEnum UnlockType
        {
            get { return GetEnumFromStr("unlockType", BingoRoom.UnlockTypeDefEnum.UNKNOWN); }
        }

        public string RoomName
        {
            get { return GetString("roomName", string.Empty); }
        }

        public int Amount
        {
            get { return GetInt("amount"); }
        }

        public int UnlockAmount
        {
            get { return GetInt("unlockAmount"); }
        }

        /// <summary>
        /// Maps the server's result string onto ResultEnum, returning UNKNOWN when no member
        /// matches.
        /// </summary>
        public ResultEnum Result
        {
            get { return GetEnumFromStr("result", ResultEnum.UNKNOWN); }
        }
    }
}
