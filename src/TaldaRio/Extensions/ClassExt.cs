using System;
using System.Collections.Generic;
using TaldaRio.Helpers.CrossPlatform;

namespace TaldaRio.Extensions
{
    public static class ClassExt
    {
        /// <summary>
        /// Returns null for an unknown name. Exceptions from malformed names are swallowed into
        /// null as well.
        /// </summary>
        public static Type AsType(this string className)
        {
            try
            {
                return Type.GetType(className);
            }
            catch
            {
                return null;
            }
        }

        public static bool IsA<T>(this object obj, bool strict = false)
        {
            // In non-strict mode any subtype counts. Strict mode needs the exact type. A null obj
            // throws.
            return (!strict) ? typeof(T).IsAssignableFromX(obj.GetType()) :
                (typeof(T) == obj.GetType());
        }

        // We use the var obj == null to verify that it is null as when using extension methods
        // the obj can be legitimately NULL 
        public static bool IsNull(this object o)
        {
            // Equals(null) catches destroyed Unity objects, which are not null references but
            // compare equal to null.
            return o == null || o.Equals(null);
        }

        public static bool EqualsDefaultValue<T>(this T obj)
        {
            return EqualityComparer<T>.Default.Equals(obj, default(T));
        }

        public static T ThrowIfNull<T>(this T data, string name) where T : class
        {
            if (IsNull(data))
            {
                throw new System.ArgumentNullException(name);
            }

            return data;
        }

        public static T ThrowIfNull<T>(this T data) where T : class
        {
            if (IsNull(data))
            {
                throw new System.ArgumentNullException();
            }

            return data;
        }

        /// <summary>
        /// Convert a struct type to nullable type, this is a no op since a struct can never be null
        /// </summary>
        public static Nullable<T> Box<T>(this T self) where T : struct
        {
            return new Nullable<T>(self);
        }

        /// <summary>
        /// Takes the ifNull branch for an empty value and the notNull branch for a present one.
        /// </summary>
        public static void Match<T>(this Nullable<T> data, Action ifNull, Action<T> notNull) where T : struct
        {
            if (data.HasValue)
            {
                notNull(data.Value);
            }
            else
            {
                ifNull();
            }
        }

        /// <summary>
        /// Uses IsNull, so a destroyed Unity object goes to ifNull.
        /// </summary>
        public static void Match<T>(this T data, Action ifNull, Action<T> notNull) where T : class
        {
            if (IsNull(data))
            {
                ifNull();
            }
            else
            {
                notNull(data);
            }
        }

        /// <summary>
        /// Same as above with the argument order swapped, for callers that list the present case
        /// first.
        /// </summary>
        public static void Match<T>(this T data, Action<T> notNull, Action ifNull) where T : class
        {
            Match(data, ifNull, notNull);
        }

        /// <summary>
        /// Returns null without calling func when data is null or destroyed.
        /// </summary>
        public static R NullChain<T, R>(this T data, Func<T, R> func) where T : class where R : class
        {
            return !IsNull(data) ? func(data) : null;
        }


        public static Nullable<R> Then<T, R>(this Nullable<T> data, Func<T, Nullable<R>> func)
            where T : struct
            where R : struct
        {
            // func runs only when a value is present. Otherwise the result is empty.
            return data.HasValue ? func(data.Value) : default(Nullable<R>);
        }

        public static R Then<T, R>(this Nullable<T> data, Func<T, R> func) where T : struct
            where R : class
        {
            return data.HasValue ? func(data.Value) : null;
        }

        public static Nullable<R> Map<T, R>(this Nullable<T> data, Func<T, R> func) where T : struct
            where R : struct
        {
            Nullable<R> Null = default(Nullable<R>);
            return data.HasValue ? new Nullable<R>(func(data.Value)) : Null;
        }

        public static Nullable<R> Map<T, R>(this T data, Func<T, R> func) where T : class
            where R : struct
        {
            Nullable<R> Null = default(Nullable<R>);
            // An empty Nullable stands for both a null source and a destroyed one.
            return !IsNull(data) ? new Nullable<R>(func(data)) : Null;
        }

        /// <summary>
        /// Runs func for its side effect only, and returns the same data so calls can be chained.
        /// </summary>
        public static T Map<T>(this T data, Action<T> func) where T : class
        {
            if (!IsNull(data))
                func(data);

            return data;
        }

        #region Helper methods for classes

        // Uses a closure to help solve erronous unwanted casting

        // On unity there are some objects where the reference isn't null, but it has a value that is
        // considered "Destroy"ed.  Unity converts that to null in, the implicit cast, but the object
        // reference is not considered to be null using ".NET's" way of thinking
        // Simple casting will cause issues, so we need to ensure that we don't accidentally do so
        // So we use the fact .net doesn't consider it null, and that unity doesn't consider it null
        // And we return a type with a closure and to avoid any behind the scenes unity casting to occur

        public static bool With<T>(this object sourceObject, Func<T, bool> action) where T : class
        {
            var self = sourceObject as T;
            // The as cast does not run Unity's null check, so a destroyed object of type T still
            // reaches action.
            return self != null && action(self);
        }

        #endregion


        #region types safe way to convert current scene to known scene types

        // Allows for some class specification, it is preferable to use these methods
        // to ensure the type of the scene is what is expected

        public static bool WithScene<TScene>(this object comp, Func<TScene, bool> action) where TScene : Scene
        {
            // comp is unused. It only lets these helpers be called as extensions from any object.
            return GameController.GetCurrentScene().With(action);
        }

        public static bool WithScene<TScene>(this object comp, Action<TScene> action) where TScene : Scene
        {
            // Adapts an Action to the bool form, so it returns true when the scene matched and the
            // action ran.
            Func<TScene, bool> fn = (TScene scene) =>
            {
                action(scene);
                return true;
            };

            return GameController.GetCurrentScene().With(fn);
        }


        public static bool WithAnyScene(this object comp, Func<Scene, bool> action)
        {
            // Matches any Scene. It is false only when there is no current scene.
            return comp.WithScene<Scene>(action);
        }

        public static bool WithAnyScene(this object comp, Action<Scene> action)
        {
            return comp.WithScene<Scene>(action);
        }

        public static bool WithGameScene(this object comp, Func<BaseGameScene, bool> action)
        {
            return comp.WithScene<BaseGameScene>(action);
        }

        public static bool WithGameScene(this object comp, Action<BaseGameScene> action)
        {
            return comp.WithScene<BaseGameScene>(action);
        }

        public static bool WithLobbyScene(this object comp, Func<BaseLobbyScene, bool> action)
        {
            return comp.WithScene<BaseLobbyScene>(action);
        }

        public static bool WithLobbyScene(this object comp, Action<BaseLobbyScene> action)
        {
            return comp.WithScene<BaseLobbyScene>(action);
        }

        public static bool WithLoginScene(this object comp, Func<LoginScene, bool> action)
        {
            return comp.WithScene<LoginScene>(action);
        }

        public static bool WithLoginScene(this object comp, Action<LoginScene> action)
        {
            return comp.WithScene<LoginScene>(action);
        }

        #endregion
    }
}
