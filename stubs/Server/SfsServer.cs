// Stand-in for the SmartFox game server: listens for the Sfs2X client stand-in on 127.0.0.1:SfsPort and answers login
// (data/sfs/login.json), extension requests (data/sfs/rooms/<room>/<cmd>.json for a room's own answer, else data/sfs/<cmd>/<key>=<value>.json
// for a request with that parameter value, else data/sfs/<cmd>.json)
// and room group subscriptions (the group's rooms from data/sfs/roomGroups/<group>.json: {"rooms": [...]}); a data file gives the answer and may list messages pushed after it ("push": [{"delay": seconds, ...}]).
// An extension request sent after a logout (and before the next login) is not answered, as the server has no user to run it for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace Server
{
	internal class SfsServer : ISfsEndpoint
	{
		readonly GameServer owner;
		int nextUserId = 1, nextRoomId = 1;
		readonly HashSet<SmartFox> loggedOut = new HashSet<SmartFox>();

		public SfsServer(GameServer owner) { this.owner = owner; SfsEndpoints.Listen(owner.SfsPort, this); }

		public void Stop() => SfsEndpoints.Close(owner.SfsPort);

		public void Connected(SmartFox client) => GameServer.Log("smartfox: client connected");
		public void Disconnected(SmartFox client) => GameServer.Log("smartfox: client disconnected");
		public void Ping(SmartFox client) => client.Post(0, () => client.LagMonitor?.Pong());

		public void Handle(SmartFox client, IRequest request)
		{
			switch (request)
			{
				case LoginRequest login: loggedOut.Remove(client); Login(client, login); break;
				case LogoutRequest _:
					loggedOut.Add(client);
					client.Post(0, () => { client.MySelf = null; client.LastJoinedRoom = null; client.Dispatch(SFSEvent.LOGOUT, new Hashtable { ["zoneName"] = client.CurrentZone }); });
					break;
				case ExtensionRequest ext:
					if (loggedOut.Contains(client)) GameServer.Log("smartfox: " + ext.ExtCmd + " after logout, not answered");
					else Extension(client, ext);
					break;
				case SubscribeRoomGroupRequest sub:
					var rooms = ((Load("roomGroups/" + sub.GroupId, null)?["rooms"] as JArray)?.OfType<JObject>() ?? new JObject[0]).Select(r => { r["groupId"] = sub.GroupId; return MakeRoom(r); }).ToList();
					client.Post(0, () => { rooms.ForEach(client.RoomManager.AddRoom); client.Dispatch(SFSEvent.ROOM_GROUP_SUBSCRIBE, new Hashtable { ["groupId"] = sub.GroupId, ["newRooms"] = rooms }); });
					break;
				case UnsubscribeRoomGroupRequest unsub:
					client.Post(0, () => client.Dispatch(SFSEvent.ROOM_GROUP_UNSUBSCRIBE, new Hashtable { ["groupId"] = unsub.GroupId }));
					break;
			}
		}

		// ${name} in a data file is filled from the request's parameters (and the login's userName).
		JObject Load(string name, ISFSObject parameters, string userName = null, string room = null)
		{
			string path = Path.Combine(owner.DataFolder, "sfs", "rooms", room ?? "-", name + ".json");
			if (room == null || !File.Exists(path)) path = parameters?.GetKeys().Select(k => Path.Combine(owner.DataFolder, "sfs", name, k + "=" + Escape(parameters.GetData(k).Data) + ".json")).FirstOrDefault(File.Exists)
				?? Path.Combine(owner.DataFolder, "sfs", name + ".json");
			if (!File.Exists(path)) { GameServer.Log("smartfox: no data for " + name); return null; }
			GameServer.Log("smartfox: " + name + " -> " + Path.GetRelativePath(owner.DataFolder, path));
			return JObject.Parse(owner.Read(path, key => key == "userName" && userName != null ? Escape(userName)
				: parameters != null && parameters.ContainsKey(key) ? Escape(parameters.GetData(key).Data) : null));
		}

		static string Escape(object v)
		{
			string json = JsonConvert.ToString(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
			return json.Substring(1, json.Length - 2);
		}

		void Login(SmartFox client, LoginRequest req)
		{
			var data = Load("login", req.Params, req.UserName);
			if (data == null || data["error"] is JObject)
			{
				var err = data?["error"] as JObject;
				client.Post(0, () => client.Dispatch(SFSEvent.LOGIN_ERROR, new Hashtable
				{
					["errorMessage"] = (string)err?["errorMessage"] ?? "Login refused", ["errorCode"] = (short)((int?)err?["errorCode"] ?? 2)
				}));
				return;
			}
			var u = data["user"] as JObject ?? new JObject();
			User me = MakeUser(u, true, req.UserName);
			var loginData = ToSFSObject(data["data"]);
			int reconnection = (int?)data["reconnectionSeconds"] ?? 0;
			client.Post((double?)data["delay"] ?? 0, () => client.LoggedIn(me, req.ZoneName, loginData, reconnection));
			Push(client, data, null);
		}

		void Extension(SmartFox client, ExtensionRequest req)
		{
			var data = Load(req.ExtCmd, req.Params, null, req.Room?.Name ?? (req.Params.ContainsKey("roomName") ? req.Params.GetUtfString("roomName") : null));
			if (data == null) return;
			if (data["params"] != null || data["cmd"] != null)
			{
				var answer = new JObject(data.Properties().Where(x => x.Name != "push"));
				client.Post((double?)data["delay"] ?? 0, () => Deliver(client, answer, req.ExtCmd, req.Room));
			}
			Push(client, data, req.Room);
		}

		void Push(SmartFox client, JObject data, Room room)
		{
			if (data["push"] is JArray push)
				foreach (JObject m in push.OfType<JObject>())
					client.Post((double?)m["delay"] ?? 0, () => Deliver(client, m, null, room));
		}

		// One server message, applied on the client's loop: an extension response (default), a room join, variable updates,
		// users entering or leaving, or any other event with its fields as parameters.
		void Deliver(SmartFox client, JObject m, string cmd, Room room)
		{
			string evt = (string)m["event"] ?? SFSEvent.EXTENSION_RESPONSE;
			switch (evt)
			{
				case SFSEvent.EXTENSION_RESPONSE:
					var args = new Hashtable { ["cmd"] = (string)m["cmd"] ?? cmd, ["params"] = ToSFSObject(m["params"]) };
					if ((string)m["room"] is string rn) room = client.GetRoomByName(rn);
					if (room != null) { args["sourceRoom"] = room.Id; args["room"] = room; }
					client.Dispatch(evt, args);
					break;
				case SFSEvent.ROOM_JOIN:
					client.Joined(MakeRoom(m["room"] as JObject ?? new JObject()));
					break;
				case SFSEvent.USER_VARIABLES_UPDATE:
					User user = client.MySelf;
					if (m["user"] is JObject uj) user = client.LastJoinedRoom?.GetUserById((int)uj["id"]) ?? MakeUser(uj, false, null);
					if (user == null) return;
					var changed = SetVariables(m["variables"], (n, v) => user.SetVariable(new SFSUserVariable(n, v)));
					client.Dispatch(evt, new Hashtable { ["user"] = user, ["changedVars"] = changed });
					break;
				case SFSEvent.ROOM_VARIABLES_UPDATE:
					Room r = m["room"] != null ? client.GetRoomByName((string)m["room"]) : client.LastJoinedRoom;
					if (r == null) return;
					var rchanged = SetVariables(m["variables"], (n, v) => r.SetVariable(new SFSRoomVariable(n, v)));
					client.Dispatch(evt, new Hashtable { ["room"] = r, ["changedVars"] = rchanged });
					break;
				case SFSEvent.USER_ENTER_ROOM:
				case SFSEvent.USER_EXIT_ROOM:
					Room at = client.LastJoinedRoom;
					if (at == null) return;
					var uo = m["user"] as JObject ?? new JObject();
					User who = at.GetUserById((int?)uo["id"] ?? -1) ?? MakeUser(uo, false, null);
					if (evt == SFSEvent.USER_ENTER_ROOM) { at.AddUser(who); client.UserManager.AddUser(who); } else at.RemoveUser(who);
					client.Dispatch(evt, new Hashtable { ["user"] = who, ["room"] = at });
					break;
				default:
					var ps = new Hashtable();
					foreach (var x in m.Properties().Where(x => x.Name != "event" && x.Name != "delay"))
						ps[x.Name] = x.Name == "errorCode" ? (short)(int)x.Value : x.Value is JValue v ? v.Value is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : v.Value : SFSValueOf(x.Value);
					client.Dispatch(evt, ps);
					break;
			}
		}

		User MakeUser(JObject u, bool isMe, string fallbackName)
		{
			var user = new SFSUser((int?)u["id"] ?? nextUserId++, (string)u["name"] ?? fallbackName ?? "user", isMe)
			{
				PrivilegeId = (int?)u["privilegeId"] ?? 0, PlayerId = (int?)u["playerId"] ?? 0
			};
			SetVariables(u["variables"], (n, v) => user.SetVariable(new SFSUserVariable(n, v)));
			return user;
		}

		Room MakeRoom(JObject r)
		{
			var room = new SFSRoom((int?)r["id"] ?? nextRoomId++, (string)r["name"] ?? "lobby", (string)r["groupId"] ?? "default")
			{
				IsGame = (bool?)r["isGame"] ?? false,
				IsPasswordProtected = (bool?)r["isPasswordProtected"] ?? false,
				MaxUsers = (int?)r["maxUsers"] ?? 100, MaxSpectators = (int?)r["maxSpectators"] ?? 0
			};
			SetVariables(r["variables"], (n, v) => room.SetVariable(new SFSRoomVariable(n, v)));
			if (r["users"] is JArray users) foreach (JObject u in users.OfType<JObject>()) room.AddUser(MakeUser(u, false, null));
			return room;
		}

		static List<string> SetVariables(JToken vars, Action<string, object> set)
		{
			var names = new List<string>();
			if (vars is JObject o) foreach (var p in o.Properties()) { set(p.Name, VariableValue(p.Value)); names.Add(p.Name); }
			return names;
		}

		// Variables hold bool, int, double, string, SFSObject or SFSArray; a number beyond int travels as a double.
		static object VariableValue(JToken v)
		{
			object o = SFSValueOf(v);
			return o is long l ? (double)l : o;
		}

		static object SFSValueOf(JToken v) => SFSObject.NewFromJsonData(new JObject { ["v"] = v }.ToString()).GetData("v").Data;

		static SFSObject ToSFSObject(JToken t) => t is JObject o ? SFSObject.NewFromJsonData(o.ToString()) : new SFSObject();
	}
}
