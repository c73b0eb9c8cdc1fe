// Stand-in for Sfs2X.Entities.Managers SFSUserManager and SFSRoomManager (SmartFoxServer 2X client): the users and rooms the client knows.
using System.Collections.Generic;
using System.Linq;

namespace Sfs2X.Entities.Managers
{
	/// <summary>
	/// This stub is much smaller than the real SFSUserManager, which can also find users by name
	/// and remove them.
	/// </summary>
	public class SFSUserManager
	{
		readonly Dictionary<int, User> users = new Dictionary<int, User>();
		public User GetUserById(int id) => users.TryGetValue(id, out var u) ? u : null;
		public void AddUser(User user) => users[user.Id] = user;
		public void Clear() => users.Clear();
	}

	public class SFSRoomManager
	{
		readonly List<Room> rooms = new List<Room>();
		public Room GetRoomByName(string name) => rooms.FirstOrDefault(r => r.Name == name);
		public List<Room> GetRoomListFromGroup(string groupId) => rooms.Where(r => r.GroupId == groupId).ToList();
		public void AddRoom(Room room) { RemoveRoom(room.Name); rooms.Add(room); }
		public void RemoveRoom(string name) => rooms.RemoveAll(r => r.Name == name);
		public void Clear() => rooms.Clear();
	}
}
