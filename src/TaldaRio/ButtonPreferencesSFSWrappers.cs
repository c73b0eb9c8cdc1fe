/*
 * Wraps the button preferences object sent by the server. ButtonsPreferences exposes id, uid,
 * component count and a test flag as getters over the wrapped data. Its UpdateObject lets the base
 * class refresh, then builds the nested GameUIZoneVideoGame wrapper, which exposes a zone type
 * string and its own component count.
 */
using Sfs2X.Entities.Data;
using TaldaRio;

namespace TaldaRio
{
    public class ButtonsPreferences : SFSObjectWrapper<ButtonsPreferences>
    {
        public int Id { get { return GetInt("id", -1); } }
        public string UId { get { return GetString("uid", string.Empty); } }
        public int Components { get { return GetInt("components", 0); } }
        /// <summary>
        /// Unlike the other flags in these wrappers, this one defaults to true when the key is
        /// absent.
        /// </summary>
        public bool TestEnvironment { get { return GetBool("testEnvironment", true); } }
        public GameUIZoneVideoGame GameUIZoneVideoGame { get; private set; }

        public ButtonsPreferences(object obj) : base(obj)
        {
        }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // Rebuilt on every update from the "gameUIZoneVideoGame" key, using an empty source
            // when that key is missing.
            GameUIZoneVideoGame = SFSObjectWrapper<GameUIZoneVideoGame>.CreateOrEmpty(GetObject("gameUIZoneVideoGame"));
        }
    }
}

public class GameUIZoneVideoGame : SFSObjectWrapper<GameUIZoneVideoGame>
{
    public string GameUIZoneType { get { return GetString("gameUIZoneType", string.Empty); } }
    public int Components { get { return GetInt("components", 0); } }

    public GameUIZoneVideoGame(object obj) : base(obj)
    {
    }
}
