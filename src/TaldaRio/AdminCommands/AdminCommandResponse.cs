namespace TaldaRio.AdminCommands
{
    using UnityEngine;
    using TaldaRio.Extensions;
    using System;
    using System.Collections;

    /// <summary>
    /// Describes a command execution feedback (response).
    /// </summary>
    public struct AdminCommandResponse
    {
        public AdminCommandResponseType Type;
        public Hashtable Data;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="type">Status of command execution.</param>
        /// <param name="data">Additional feedback related to command execution.</param>
        public AdminCommandResponse(AdminCommandResponseType type, Hashtable data)
        {
            Type = type;
            Data = data;
        }
        
        /// <summary>
        /// Creates an object from a hashtable description.
        /// </summary>
        public static AdminCommandResponse FromHash(Hashtable hash)
        {
            try
            {
                // Parsing mirrors AdminCommand: an unknown type becomes UnkownResponse, and
                // missing data becomes an empty table.
                AdminCommandResponseType responseType = hash.GetEnum("type", AdminCommandResponseType.UnkownResponse);
                Hashtable data = hash.GetHash("data", new Hashtable());
                return new AdminCommandResponse(responseType, data);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // On failure Data is null, unlike the empty table returned on the normal
                // missing-data path.
                return new AdminCommandResponse(AdminCommandResponseType.UnkownResponse, null);
            }
        }
        
        /// <summary>
        /// A wire serializable representation of the current object.
        /// </summary>
        public Hashtable ToHash()
        {
            try
            {
                Hashtable hash = new Hashtable();
                hash.Add("type", Convert.ToInt32(Type));
                hash.Add("data", Data);
                return hash;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return new Hashtable();
            }
        }
    }
}
