// Stand-in for the Sfs2X.Requests the game sends (SmartFoxServer 2X client): IRequest, LoginRequest, LogoutRequest,
// ExtensionRequest, SubscribeRoomGroupRequest and UnsubscribeRoomGroupRequest; each carries its arguments to the server.
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
	public interface IRequest { }

	public class LoginRequest : IRequest
	{
		public string UserName { get; }
		public string Password { get; }
		public string ZoneName { get; }
		public ISFSObject Params { get; }
		public LoginRequest(string userName, string password = "", string zoneName = null, ISFSObject parameters = null)
		{ UserName = userName; Password = password; ZoneName = zoneName; Params = parameters; }
	}

	public class LogoutRequest : IRequest { }

	public class ExtensionRequest : IRequest
	{
		public string ExtCmd { get; }
		public ISFSObject Params { get; }
		public Room Room { get; }
		/// <summary>
		/// useUDP is ignored here and not stored, whereas the real client sends an ExtensionRequest
		/// with useUDP set over its UDP channel.
		/// </summary>
		public ExtensionRequest(string extCmd, ISFSObject parameters = null, Room room = null, bool useUDP = false)
		{ ExtCmd = extCmd; Params = parameters ?? new SFSObject(); Room = room; }
	}

	public class SubscribeRoomGroupRequest : IRequest
	{
		public string GroupId { get; }
		public SubscribeRoomGroupRequest(string groupId) { GroupId = groupId; }
	}

	public class UnsubscribeRoomGroupRequest : IRequest
	{
		public string GroupId { get; }
		public UnsubscribeRoomGroupRequest(string groupId) { GroupId = groupId; }
	}
}
