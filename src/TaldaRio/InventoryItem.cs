/*
 * Wraps one inventory entry. Scalar fields are read from the underlying object on each access,
 * while the nested Item is built once and then cached. Equality and hashing are keyed on Id.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

namespace TaldaRio
{
    public class InventoryItem : SFSObjectWrapper<InventoryItem>
    {
        /// <summary>
        /// Holds the Item built on first access to the Item property.
        /// </summary>
        private Item itemCache;

        public InventoryItem(object obj) : base(obj)
        {
        }

        public long Id
        {
            get { return GetLong("id", -1L); }
        }

        public int Order
        {
            get { return GetInt("order", -1); }
        }

        public long? Duration
        {
            get { return GetLong("duration", default(long?)); }
        }

        public int? RemainingUses
        {
            get { return GetInt("remainingUses", default(int?)); }
        }

        public bool CanBeUsed
        {
            get { return GetBool("canBeUsed", false); }
        }

        public bool IsBeingUsed
        {
            get { return GetBool("isBeingUsed", false); }
        }

        public Item Item
        {
            get
            {
                // Only a non-null result is reused, so an entry with no "item" object is looked up
                // again on every access.
                if (itemCache != null)
                {
                    return itemCache;
                }

                // CreateOrNull builds the Item from the nested "item" object, and the lookup
                // default for a missing key is null.
                itemCache = ClassExt.NullChain(GetObject("item", null), itemObject => SFSObjectWrapper<Item>.CreateOrNull(itemObject));
                return itemCache;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Objects of a different runtime type, including subclasses, are never equal to this
            // one.
            return obj.GetType() == GetType() && Equals((InventoryItem)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the low 32 bits of Id, so ids 1 and 4294967297 both hash to 1, and the
            // default Id of -1 hashes to -1.
            return (int)Id;
        }
    }
}
