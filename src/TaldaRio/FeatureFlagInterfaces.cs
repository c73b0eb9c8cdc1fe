namespace TaldaRio
{
    // Flags tested with typeof(I...).IsAssignableFrom on the flag type parameters.
    /// <summary>LRUCache: limit by total size.</summary>
    public interface ISizeConstraint
    {
    }

    /// <summary>LRUCache: limit by item count.</summary>
    public interface ICountConstraint
    {
    }

    /// <summary>AnimationBank: bank of a game.</summary>
    public interface IGameBank
    {
    }

    /// <summary>AnimationBank: bank common to all games.</summary>
    public interface ICommonBank
    {
    }
}
