/*
 * Wraps each element of the ticket response array as an EquipmentInventoryItem and passes the
 * resulting list to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Model.Store;

namespace TaldaRio
{
    public class TicketManager : SingletonDefault<TicketManager>
    {
        public void GetTickets(string ticketId, Action<List<EquipmentInventoryItem>> onSuccess, Action<string> onError)
        {  
            TicketApiRequests.GetTickets(ticketId, delegate (ArrayList array)
            {
                List<EquipmentInventoryItem> result = SFSObjectWrapper<EquipmentInventoryItem>.CreateFromArray(array);
                onSuccess.SafeInvoke(result);
            }, delegate(string e) { onError.SafeInvoke(e);});
        }
    }
}
