/*
 * Wraps the object that names a UI button's kind, converting its "uid" string into TypeEnum and
 * falling back to UNKNOWN.
 */
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    public class GameUIComponentType : SFSObjectWrapper<GameUIComponentType>
    {
        public enum TypeEnum
        {
            BINGO_BUTTON_EXTRA_BONUS,
            BINGO_BUTTON_DAILY_BONUS,
            BINGO_BUTTON_DAILY_OFFER,
            BINGO_BUTTON_TOURNAMENTS,
            BINGO_BUTTON_METRO,
            BINGO_BUTTON_MISCELLANEOUS,
            BINGO_BUTTON_PACK,
            BLANK,
            UNKNOWN
        }

        public TypeEnum UId;

        public GameUIComponentType(object obj) : base(obj)
        {
        }

        public override void UpdateObject()
        {
            // Unlike the other wrappers here, the enum is read before base.UpdateObject runs.
            UId = this.GetEnumFromStr("uid", TypeEnum.UNKNOWN);
            base.UpdateObject();
        }
    }
}
