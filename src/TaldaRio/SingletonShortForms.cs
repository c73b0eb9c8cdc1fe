using System;
using System.Reflection;

namespace TaldaRio
{
    static class SingletonLookup
    {
        // The nearest public static Instance up T's class chain (a class may hide its base's).
        public static PropertyInfo InstanceOf(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One-argument form of PersistentSingleton: hands on to T's own Instance, whatever flag T was
    /// declared with.
    /// </summary>
    public static class PersistentSingleton<T> where T : class
    {
        private static readonly PropertyInfo instance = SingletonLookup.InstanceOf(typeof(T));

        public static T Instance
        {
            get { return (T)instance.GetValue(null); }
        }

        public static T GetInstance()
        {
            return Instance;
        }
    }

    /// <summary>
    /// One-argument form of Singleton: hands on to T's own Instance, whatever features T was
    /// declared with.
    /// </summary>
    public static class Singleton<T> where T : class
    {
        private static readonly PropertyInfo instance = SingletonLookup.InstanceOf(typeof(T));

        public static T Instance
        {
            get { return (T)instance.GetValue(null); }
        }

        public static T GetInstance()
        {
            return Instance;
        }
    }
}
