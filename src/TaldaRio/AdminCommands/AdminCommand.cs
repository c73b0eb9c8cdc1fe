/*
 * Carries one admin command between the admin socket and the code that runs it: its type, a
 * hashtable of arguments, the sending client and a message id. FromHash and ToHash convert it to
 * and from a hashtable with the keys "type" and "data". FinishCommand closes the command by
 * sending an AdminCommandResponse back through Client, tagged with Id.
 */
namespace TaldaRio.AdminCommands {

    using System.Collections;
    using UnityEngine;
    using TaldaRio.Extensions;
    using System;

    public struct AdminCommand
    {
        public AdminCommandType Type;
        public Hashtable Data;
        public NetSocketAdmin Client;
        /// <summary>
        /// Message id echoed in the response that FinishCommand sends; every constructor sets it to
        /// 0.
        /// </summary>
        public int Id;

        public AdminCommand(AdminCommandType commandType)
        {
            Type = commandType;
            Data = null;
            Client = null;
            Id = 0;
        }

        public AdminCommand(AdminCommandType commandType, Hashtable data)
        {
            Type = commandType;
            Data = data;
            Client = null;
            Id = 0;
        }

        public AdminCommand(AdminCommandType commandType, Hashtable data, NetSocketAdmin client)
        {
            Type = commandType;
            Data = data;
            Client = client;
            Id = 0;
        }

        public static AdminCommand FromHash(Hashtable hash, NetSocketAdmin client = null)
        {
            try
            {
                // The second arguments are the fallbacks for "type" and "data"; only a thrown
                // exception reaches the catch below.
                AdminCommandType type = hash.GetEnum("type", AdminCommandType.UnkownCommand);
                Hashtable data = hash.GetHash("data", new Hashtable());
                return new AdminCommand(type, data, client);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // On failure the command has UnkownCommand, null Data and no Client, so
                // FinishCommand on it sends nothing back.
                return new AdminCommand(AdminCommandType.UnkownCommand);
            }
        }

        public Hashtable ToHash()
        {
            try
            {
                Hashtable hash = new Hashtable();
                // The enum is written as its integer value.
                hash.Add("type", Convert.ToInt32(Type));
                hash.Add("data", Data);
                return hash;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
                return new Hashtable();
            }
        }

        /// <summary>
        /// Finish current command and notify the originating client about the execution status.
        /// </summary>
        /// <param name="response">Execution status</param>
        /// <param name="data">Additional feedback to be included in the response</param>
        public bool FinishCommand(AdminCommandResponseType response, Hashtable data)
        {
            // A command built without a Client gets no message, but the log line below is still
            // written.
            if (Client != null)
            {
                AdminCommandResponse commandResponse = new AdminCommandResponse(response, data);
                Client.Send(new NetAdminServer.NetAdminMessage(Id, NetAdminServer.AdminServerMessageType.AdminCommandResponse, commandResponse.ToHash()));
            }
            PSLog.W(CommonLogCategories.Admin, true).Invoke(PSLog.Format("Admin Command finished: {0} response {1}", Type, response));
            // Returns false whatever the response was.
            return false;
        }

        /// <summary>
        /// Finish current command and notify the originating client about the execution status.
        /// </summary>
        /// <param name="response">Execution status</param>
        public bool FinishCommand(AdminCommandResponseType response)
        {
            return FinishCommand(response, null);
        }
    }
}
