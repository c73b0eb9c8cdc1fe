//
// Contains other game infomation
//
using System;

namespace TaldaRio {

	/// <summary>
	/// Read-only view over the object passed to the constructor; each property reads one named key
	/// through the base class getters, passing an empty string or 0 as the second argument.
	/// </summary>
	public class OtherGame : SFSObjectWrapper<OtherGame> {

		public OtherGame(object obj) : base(obj) { }

		public string GameName { get => GetString("gameName", string.Empty); }
		public string ParentGameName { get => GetString("parentGameName", string.Empty); }
		public string Android { get => GetString("android", string.Empty); }
		public string ITunes { get => GetString("itunes", string.Empty); }
		public Int16 IdVideoGame { get => GetShort("idVideoGame", 0); }

	}
}
