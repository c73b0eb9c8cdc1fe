/*
 * Wraps an equipment summary payload and turns its "inventory" and "items" arrays into typed lists
 * each time UpdateObject runs.
 */
using TaldaRio.Model.Store;
using Sfs2X.Entities.Data;
using System.Collections;
using System.Collections.Generic;

public class EquipmentTypeSummary : SFSObjectWrapper<EquipmentTypeSummary>
{
    public EquipmentTypeSummary(object obj) : base(obj)
    {
    }


    public List<EquipmentInventoryItem> PlayerInventory { get; private set; }
    public List<EquipmentItem> Items { get; private set; }

    public override void UpdateObject()
    {
        base.UpdateObject();
        // A missing key falls back to an empty ArrayList, so each list is built from an empty
        // collection rather than from an absent value.
        PlayerInventory = CreateFromArray<EquipmentInventoryItem>(GetCollection("inventory", new ArrayList()));
        Items = CreateFromArray<EquipmentItem>(GetCollection("items", new ArrayList()));
    }
}
