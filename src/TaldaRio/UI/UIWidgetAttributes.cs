/*
 * Attributes that UI widget types carry to describe how they are loaded and pooled, each read back
 * per type through Utils.GetAttribute. It also defines EnumFlagsAttribute, a Unity
 * PropertyAttribute for fields that can optionally hold an enum name.
 */
namespace TaldaRio.UI
{
	using System;
    using UnityEngine;
    using TaldaRio.Extensions;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class UIWidgetAttribute : System.Attribute
    {
        /// <summary>
        /// Every argument is optional: UILib and Folder default to null, Disconnect to false and
        /// Placeable to true.
        /// </summary>
        public UIWidgetAttribute(string uiLib = null, string folder = null, bool disconnect = false, bool placeable = true)
        {
            this.UILib = uiLib;
            this.Folder = folder;
            this.Disconnect = disconnect;
            this.Placeable = placeable;
        }

        public string UILib { get; private set; }
        public string Folder { get; private set; }
        public bool Disconnect { get; private set; }
        public bool Placeable { get; private set; }

        /// <summary>
        /// Returns whatever Utils.GetAttribute yields for the type.
        /// </summary>
        public static UIWidgetAttribute GetAttribute(Type t)
        {
            return Utils.GetAttribute<UIWidgetAttribute>(t);
        }

        /// <summary>
        /// Generic form limited to UIWidget subclasses. It forwards typeof(T) to the overload
        /// above.
        /// </summary>
        public static UIWidgetAttribute GetAttribute<T>() where T : UIWidget
        {
            return GetAttribute(typeof(T));
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EnumFlagsAttribute : PropertyAttribute
    {
        public string enumName;

        public EnumFlagsAttribute() { }

        public EnumFlagsAttribute(string name)
        {
            enumName = name;
        }
    }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class UIWidgetPooledAttribute : System.Attribute
	{
        /// <summary>
        /// Cache and Pool default to true. InitialSize and MaxSize default to -1, and Behavior
        /// defaults to the pool's Default behaviour type.
        /// </summary>
        public UIWidgetPooledAttribute(bool cache = true, bool pool = true, int initialSize = -1, int maxSize = -1, GameObjectPool.PoolBehaviorType behavior = GameObjectPool.PoolBehaviorType.Default)
        {
            this.Cache = cache;
            this.Pool = pool;
            this.InitialSize = initialSize;
            this.MaxSize = maxSize;
            this.Behavior = behavior;
        }

        public bool Cache { get; private set; }
        public bool Pool { get; private set; }
        public int InitialSize { get; private set; }
        public int MaxSize { get; private set; }
        public GameObjectPool.PoolBehaviorType Behavior { get; private set; }

        public static UIWidgetPooledAttribute GetAttribute(Type t)
        {
            return Utils.GetAttribute<UIWidgetPooledAttribute>(t);
        }

        /// <summary>
        /// Generic form limited to UIWidget subclasses. It forwards typeof(T) to the Type overload.
        /// </summary>
        public static UIWidgetPooledAttribute GetAttribute<T>() where T : UIWidget
        {
            return GetAttribute(typeof(T));
        }
	}
}
