/*
 * Gives each subclass T one lazily created instance. The flag type T2 chooses which GameController
 * update callbacks that instance registers for, by which feature interfaces it implements.
 */
using TaldaRio.Helpers.CrossPlatform;
using static TaldaRio.UI.UITypes;

namespace TaldaRio
{
    public abstract class SingletonFlag
    {
        public interface IFeatureUpdate
        {}
        
        public interface IFeatureLateUpdate
        {}
    }
    
    public class SingletonNoFeatures : SingletonFlag
    {}
    
    public class SingletonFeaturesUpdate : SingletonFlag,SingletonFlag.IFeatureUpdate
    {}
    
    public class SingletonFeaturesLateUpdate : SingletonFlag,SingletonFlag.IFeatureLateUpdate
    {}
    
    public class SingletonFeaturesAllUpdates : SingletonFlag,SingletonFlag.IFeatureUpdate,SingletonFlag.IFeatureLateUpdate
    {}

    /// <summary>
    /// Uses SingletonNoFeatures, so the instance registers for no update callbacks.
    /// </summary>
    public class SingletonDefault<T> : Singleton<T,SingletonNoFeatures> where T : Singleton<T,SingletonNoFeatures>
    {}
    
    public abstract class Singleton<T,T2> : IUpdateHandler where T : Singleton<T,T2> where T2 : SingletonFlag
    {
        private static T instance;

        public static bool NeedsInit = false;

        public static T Instance
        {
            get
            {
                // The instance is created and initialized on first access, so update registration
                // happens only then.
                if (instance == null)
                {
                    instance = System.Activator.CreateInstance<T>();
                    instance.Initialize();
                }
                
                return instance;
            }
        }
        
        public static T GetInstance()
        {
            return Instance;
        }
        
        /// <summary>
        /// Reading Instance here forces creation and registration ahead of first use.
        /// </summary>
        public static void InitializeStatic()
        {
            T initInit = Instance;
        }

        protected Singleton()
        {}

        /// <summary>
        /// Subclasses that override this need to call the base method, or the update registrations
        /// are skipped. A flag type with both interfaces, such as SingletonFeaturesAllUpdates,
        /// registers twice: once for update and once with the late flag.
        /// </summary>
        protected virtual void Initialize()
        {
            if (NeedsUpdate())
            {
                GameController.RegisterUpdateCallback(this);
            }
            if (NeedsLateUpdate())
            {
                GameController.RegisterUpdateCallback(this,true);
            }
        }
        
        private static bool NeedsUpdate()
        {
            // This is true when T2 implements IFeatureUpdate; SingletonFeaturesUpdate and
            // SingletonFeaturesAllUpdates do.
            return ReflectionHelpers.IsAssignableFromX(typeof(SingletonFlag.IFeatureUpdate), typeof(T2));
        }
        
        private static bool NeedsLateUpdate()
        {
            return ReflectionHelpers.IsAssignableFromX(typeof(SingletonFlag.IFeatureLateUpdate), typeof(T2));
        }
        
        public virtual void HandleUpdate()
        {
        }

        public virtual void HandleLateUpdate()
        {
        }

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return true;
        }
    }
}
