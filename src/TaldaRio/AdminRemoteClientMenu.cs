using System.Net;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// Admin tab that connects this game, as a remote admin tool, to another game's admin server.
    /// The connection is remembered (Prefs "remote_admin.*") and reopened on the next start; with
    /// LoggingRemotely the other game's log lines are written to this game's log.
    /// </summary>
    public class AdminRemoteClientMenu : AdminMenuCategory<AdminRemoteClientMenu>
    {
        public const string MENU_TITLE = "Remote admin";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminRemoteClientMenu";

        private static NetActorClient client;

        public static AdminMenu.Category CreateCategory()
        {
            var category = new AdminMenu.Category();
            category.AdminOnly = true;
            category.Title = MENU_TITLE;
            category.PrefabResource = MENU_PREFAB;
            return category;
        }

        public bool LoggingRemotely
        {
            get { return Prefs.Get<bool>("remote.admin.logging_remotely"); }
            set { Prefs.Set("remote.admin.logging_remotely", value); }
        }

        public void Connect(string ip, string port)
        {
            if (client != null)
                client.Close();
            client = new NetActorClient("AdminRemoteClient");
            client.OnConnected = () =>
            {
                Prefs.Set("remote_admin.connected", true);
                Prefs.Set("remote_admin.ip", ip);
                Prefs.Set("remote_admin.port", port);
            };
            client.OnConnectionError = e => Prefs.Set("remote_admin.connected", false);
            client.OnReceiveData = OnMessage;
            IPAddress address;
            int portNumber;
            if (!IPAddress.TryParse(ip, out address) || !int.TryParse(port, out portNumber) || !client.Connect<NetAdminServer.NetAdminMessage>(address, portNumber))
                Prefs.Set("remote_admin.connected", false);
        }

        private void OnMessage(INetMessage message)
        {
            var adminMessage = (NetAdminServer.NetAdminMessage)message;
            if (adminMessage.Type == NetAdminServer.AdminServerMessageType.Log && LoggingRemotely)
            {
                var item = Logger.LogItem.CreateOrNull(adminMessage.Data);
                if (item != null)
                    UnityEngine.Debug.Log("[remote] " + item);
            }
            else if (adminMessage.Type == NetAdminServer.AdminServerMessageType.AdminCommandResponse)
            {
                UnityEngine.Debug.Log("[remote] command " + adminMessage.Id + " answered: " + adminMessage.Data.ToJSONString());
            }
        }
    }
}
