// Stand-in for Sfs2X.Entities.Room and SFSRoom (SmartFoxServer 2X client): a room with its users and variables.
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
	public interface Room
	{
		int Id { get; }
		string Name { get; }
		string GroupId { get; }
		bool IsGame { get; }
		bool IsPasswordProtected { get; }
		int UserCount { get; }
		int MaxUsers { get; }
		int MaxSpectators { get; }
		int Capacity { get; }
		List<User> UserList { get; }
		List<User> PlayerList { get; }
		RoomVariable GetVariable(string name);
		bool ContainsVariable(string name);
		void SetVariable(RoomVariable roomVariable);
		User GetUserById(int id);
		void AddUser(User user);
		void RemoveUser(User user);
	}

	public class SFSRoom : Room
	{
		readonly Dictionary<string, RoomVariable> variables = new Dictionary<string, RoomVariable>();
		readonly List<User> users = new List<User>();
		int userCount;
		public int Id { get; }
		public string Name { get; set; }
		public string GroupId { get; }
		public bool IsGame { get; set; }
		public bool IsPasswordProtected { get; set; }
		public int UserCount { get => users.Count > 0 ? users.Count : userCount; set => userCount = value; }
		public int MaxUsers { get; set; }
		public int MaxSpectators { get; set; }
		public int Capacity => MaxUsers + MaxSpectators;
		public List<User> UserList => users.ToList();
		public List<User> PlayerList => users.Where(u => u.IsPlayer).ToList();

		public SFSRoom(int id, string name, string groupId = "default") { Id = id; Name = name; GroupId = groupId; }

		// The room list layout of the protocol: id, name, group, isGame, isHidden, isPasswordProtected, userCount, maxUsers,
		// variables ([name, type, value] each), then spectatorCount and maxSpectators for game rooms.
		public static Room FromSFSArray(ISFSArray sfsa)
		{
			// The real client reads index 4 (isHidden) and index 9 (spectatorCount), but this stub
			// skips them because its SFSRoom has neither property. Each variable keeps only its
			// name and its value at index 2; its type code is not read.
			var room = new SFSRoom(sfsa.GetInt(0), sfsa.GetUtfString(1), sfsa.GetUtfString(2))
			{
				IsGame = sfsa.GetBool(3), IsPasswordProtected = sfsa.GetBool(5),
				UserCount = sfsa.GetShort(6), MaxUsers = sfsa.GetShort(7)
			};
			ISFSArray vars = sfsa.GetSFSArray(8);
			for (int i = 0; vars != null && i < vars.Size(); i++)
			{
				ISFSArray v = vars.GetSFSArray(i);
				room.SetVariable(new SFSRoomVariable(v.GetUtfString(0), v.GetElementAt(2)));
			}
			if (room.IsGame && sfsa.Size() > 10) room.MaxSpectators = sfsa.GetShort(10);
			return room;
		}

		public RoomVariable GetVariable(string name) => variables.TryGetValue(name, out var v) ? v : null;
		public bool ContainsVariable(string name) => variables.ContainsKey(name);
		public void SetVariable(RoomVariable roomVariable)
		{
			if (roomVariable.IsNull()) variables.Remove(roomVariable.Name);
			else variables[roomVariable.Name] = roomVariable;
		}
		public User GetUserById(int id) => users.FirstOrDefault(u => u.Id == id);
		public void AddUser(User user) { if (!users.Contains(user)) users.Add(user); }
		public void RemoveUser(User user) => users.Remove(user);
		public override string ToString() => "[Room: " + Name + ", Id: " + Id + ", GroupId: " + GroupId + "]";
	}
}
