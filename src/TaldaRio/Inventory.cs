/*
 * Wraps a server inventory payload. Items, RequestId and Scope are derived only when UpdateObject
 * runs.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    public class Inventory : SFSObjectWrapper<Inventory>
    {
        public Inventory(object obj) : base(obj)
        {
        }

        public List<InventoryItem> Items { get; private set; }
        public int? RequestId { get; private set; }
        
        public ItemScope? Scope { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();

            // Items is built from the "inventory" array, and the default passed for a missing key
            // is null.
            Items = ClassExt.NullChain(GetCollection("inventory", null), collection => SFSObjectWrapper<InventoryItem>.CreateFromArray(collection));
            // A missing "c" gives 0, not null.
            RequestId = GetInt("c", 0);
            // Scope is null only when the "s" key is missing. When it is present,
            // Item.ScopeFromInt converts the number.
            Scope = ContainsKey("s") ? Item.ScopeFromInt(GetInt("s", 0)) : (ItemScope?)null;
        }
    }
}
