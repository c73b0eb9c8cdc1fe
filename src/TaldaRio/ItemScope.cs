/*
 * Where an item applies: globally, in the lobby, or in a game.
 */
namespace TaldaRio {
    public enum ItemScope {
        Global,
        Lobby,
        Game
    }
}
