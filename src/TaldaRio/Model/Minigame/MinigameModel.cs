/*
 * Wraps one minigame entry object. Id, Uid and Active are read from the object on every access.
 * GraphicResources and MinigameType are resolved once, in the constructor. The type string maps
 * onto MinigameWrapper.MinigameType, and the nested GraphicResourceModel wraps the
 * "graphicResources" object with the same getter style.
 */
using System.Collections;
using TaldaRio.REST.Minigames;

namespace TaldaRio.Model.Minigame
{
	public class MinigameModel : SFSObjectWrapper<MinigameModel>
	{
		public MinigameWrapper.MinigameType MinigameType;
		
		public MinigameModel(object obj) : base(obj)
		{
			// An empty Hashtable is passed when "graphicResources" is absent, so CreateOrNull
			// never receives a missing value from this call.
			GraphicResources = GraphicResourceModel.CreateOrNull (GetObject ("graphicResources", new Hashtable ()));
			// Set MinigameType from Type
			string type = GetString ("type", string.Empty);
			// The match is case-sensitive and covers seven strings, BINGO and CHEST among them.
			// For example "WHEEL" gives WHEEL, while "wheel" or a missing key gives UNSUPPORTED.
			switch (type)
			{
			case "CUBE":
				MinigameType = MinigameWrapper.MinigameType.CUBE;
				break;
			case "SHOOT":
				MinigameType = MinigameWrapper.MinigameType.SHOOT;
				break;
			case "SLOTS":
				MinigameType = MinigameWrapper.MinigameType.SLOTS;
				break;
			case "BINGO":
				MinigameType = MinigameWrapper.MinigameType.BINGO;
				break;
			case "EXTRA_BONUS":
				MinigameType = MinigameWrapper.MinigameType.EXTRA_BONUS;
				break;
			case "CHEST":
				MinigameType = MinigameWrapper.MinigameType.CHEST;
				break;
			case "WHEEL":
				MinigameType = MinigameWrapper.MinigameType.WHEEL;
				break;
			default:
				MinigameType = MinigameWrapper.MinigameType.UNSUPPORTED;
				break;
			}
		}

		// Attributes
		public int Id => GetInt ("id", -1);

		/// <summary>
		/// These getters rerun the lookup each time and fall back to -1, an empty string and false
		/// when a key is missing.
		/// </summary>
		public string Uid => GetString ("uid", string.Empty);

		public bool Active => GetBool ("active", false);

		public GraphicResourceModel GraphicResources;
		
		// Methods

		public override string ToString()
		{
			return string.Format("[Id: {0}, Uid: {1}, Active: {2}, GraphicResource: {3}]", Id, Uid, Active, GraphicResources);
		}

		/// <summary>
		/// Same lookup pattern for a graphic resource: -1 or an empty string when id, name or path
		/// is absent.
		/// </summary>
		public class GraphicResourceModel : SFSObjectWrapper<GraphicResourceModel>
		{
			public GraphicResourceModel(object obj) : base(obj) { }

			public int Id => GetInt ("id", -1);

			public string Name => GetString ("name", string.Empty);

			public string Path => GetString ("path", string.Empty);

			public override string ToString()
			{
				return string.Format("[Id: {0}, Name: {1}, Path: {2}]", Id, Name, Path);
			}
		}
	}
}
