// Stand-in for Sfs2X.Core.BaseEvent, SFSEvent and EventListenerDelegate (SmartFoxServer 2X client): the events the client raises.
using System.Collections;

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent
	{
		public string Type { get; }
		public Hashtable Params { get; set; }
		public object Target { get; set; }
		public BaseEvent(string type, Hashtable args = null) { Type = type; Params = args ?? new Hashtable(); }
		public override string ToString() => Type + " " + Params.Count;
	}

	public class SFSEvent : BaseEvent
	{
		/// <summary>
		/// Only a subset of the real SFSEvent constants; events such as PUBLIC_MESSAGE, ROOM_ADD or
		/// USER_COUNT_CHANGE are not defined in this stub.
		/// </summary>
		public const string CONNECTION = "connection", CONNECTION_LOST = "connectionLost", CONNECTION_RETRY = "connectionRetry",
			CONNECTION_RESUME = "connectionResume", SOCKET_ERROR = "socketError", LOGIN = "login", LOGIN_ERROR = "loginError",
			LOGOUT = "logout", EXTENSION_RESPONSE = "extensionResponse", PING_PONG = "pingPong", ADMIN_MESSAGE = "adminMessage",
			ROOM_JOIN = "roomJoin", ROOM_JOIN_ERROR = "roomJoinError", USER_ENTER_ROOM = "userEnterRoom", USER_EXIT_ROOM = "userExitRoom",
			USER_VARIABLES_UPDATE = "userVariablesUpdate", ROOM_VARIABLES_UPDATE = "roomVariablesUpdate",
			ROOM_GROUP_SUBSCRIBE = "roomGroupSubscribe", ROOM_GROUP_SUBSCRIBE_ERROR = "roomGroupSubscribeError",
			ROOM_GROUP_UNSUBSCRIBE = "roomGroupUnsubscribe", ROOM_GROUP_UNSUBSCRIBE_ERROR = "roomGroupUnsubscribeError";
		public SFSEvent(string type, Hashtable args = null) : base(type, args) { }
	}
}
