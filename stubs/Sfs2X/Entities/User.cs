// Stand-in for Sfs2X.Entities.User and SFSUser (SmartFoxServer 2X client): a user with its variables.
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
	public interface User
	{
		int Id { get; }
		string Name { get; }
		int PlayerId { get; }
		bool IsPlayer { get; }
		bool IsItMe { get; }
		bool IsAdmin();
		UserVariable GetVariable(string name);
		bool ContainsVariable(string name);
		void SetVariable(UserVariable userVariable);
	}

	public class SFSUser : User
	{
		readonly Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable>();
		public int Id { get; }
		public string Name { get; }
		public int PlayerId { get; set; }
		public bool IsPlayer => PlayerId > 0;
		public bool IsItMe { get; }
		public int PrivilegeId { get; set; }

		public SFSUser(int id, string name, bool isItMe = false) { Id = id; Name = name; IsItMe = isItMe; }

		public bool IsAdmin() => PrivilegeId == 3;
		public UserVariable GetVariable(string name) => variables.TryGetValue(name, out var v) ? v : null;
		public bool ContainsVariable(string name) => variables.ContainsKey(name);
		public void SetVariable(UserVariable userVariable)
		{
			if (userVariable.IsNull()) variables.Remove(userVariable.Name);
			else variables[userVariable.Name] = userVariable;
		}
		public override string ToString() => "[User: " + Name + ", Id: " + Id + ", isMe: " + IsItMe + "]";
	}
}
