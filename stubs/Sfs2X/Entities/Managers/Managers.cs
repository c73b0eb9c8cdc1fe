// Stand-in for Sfs2X.Entities.Managers SFSUserManager and SFSRoomManager (SmartFoxServer 2X client): the users and rooms the client knows.
using System.Collections.Generic;
using System.Linq;

namespace Sfs2X.Entities.Managers
{
	public class SFSUserManager
	{
		readonly Dictionary<int, User> users = new Dictionary<int, User>();
		public User GetUserById(int id) => users.TryGetValue(id, out var u) ? u : null;
		public User GetUserByName(string name) => users.Values.FirstOrDefault(u => u.Name == name);
		public void AddUser(User user) => users[user.Id] = user;
		public void RemoveUser(User user) => users.Remove(user.Id);
		public void Clear() => users.Clear();
	}

	public class SFSRoomManager
	{
		readonly List<Room> rooms = new List<Room>();
		public Room GetRoomById(int id) => rooms.FirstOrDefault(r => r.Id == id);
		public Room GetRoomByName(string name) => rooms.FirstOrDefault(r => r.Name == name);
		public List<Room> GetRoomList() => rooms.ToList();
		public List<Room> GetRoomListFromGroup(string groupId) => rooms.Where(r => r.GroupId == groupId).ToList();
		public List<Room> GetJoinedRooms() => rooms.Where(r => r.IsJoined).ToList();
		public void AddRoom(Room room) { RemoveRoom(room.Name); rooms.Add(room); }
		public void RemoveRoom(string name) => rooms.RemoveAll(r => r.Name == name);
		public void Clear() => rooms.Clear();
	}
}
