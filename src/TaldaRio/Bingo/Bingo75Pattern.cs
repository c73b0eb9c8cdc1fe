/*
 * Wraps one 75-ball pattern: its uid is read live, and its positions array is cached in
 * UpdateObject, empty when absent.
 */
using Sfs2X.Entities.Data;

namespace TaldaRio.Bingo
{
    public class Bingo75Pattern : SFSObjectWrapper<Bingo75Pattern>
    {
        public Bingo75Pattern(object obj) : base(obj)
        {
        }

        public string Uid
        {
            get { return GetString("uid", string.Empty); }
        }

        public int[] Positions { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();

            Positions = GetIntArray("positions", new int[] { });
        }
    }
}
