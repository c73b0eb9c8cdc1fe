namespace TaldaRio
{
    // Flags tested with typeof(I...).IsAssignableFrom on the flag type parameters.

    /// <summary>PersistentSingleton: the object is visible in the hierarchy.</summary>
    public interface IShowInHierarchy
    {
    }

    /// <summary>PersistentSingleton: the object is hidden in the hierarchy.</summary>
    public interface IHideInHierarchy
    {
    }

    /// <summary>PersistentSingleton: reuse one shared GameObject.</summary>
    public interface IReuseGameObject
    {
    }

    /// <summary>PersistentSingleton: never spawned on demand, must already exist.</summary>
    public interface ICanNotSpawn
    {
    }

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
