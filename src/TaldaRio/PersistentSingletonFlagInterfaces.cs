namespace TaldaRio
{
    // The behaviours a PersistentSingletonFlag can carry; PersistentSingleton checks them with typeof.
    public interface IShowInHierarchy { }

    public interface IHideInHierarchy { }

    public interface ICanNotSpawn { }

    public interface IReuseGameObject { }
}
