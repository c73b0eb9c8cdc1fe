/*
 * Holds a Unity object as the target of a shared pointer. It reports a byte size, a hash and
 * validity, and destroys the object in OnDisposed. After that it counts as invalid with hash 0.
 */
using System;

using UnityEngine;

using TaldaRio.Extensions;

namespace TaldaRio
{
    public class SharedObjectPointee<TData> : ISharedPointee, ISizeble where TData : UnityEngine.Object
    {
        public SharedObjectPointee(TData data)
        {
            this.Data = data;
        }

        public TData Data
        {
            get; private set;
        }

        public long GetSize()
        {
            var tex = this.Data as Texture2D;
            // Unity's bool conversion also treats an already destroyed texture as false. Any
            // non-texture object reports size 0.
            if(tex)
            {
                return tex.GetSize();
            }

            return 0L;
        }

        public virtual void OnDisposed()
        {
            // Unity's overloaded == also matches destroyed objects, so they are not destroyed
            // twice.
            if(this.Data == null)
                return;

            Utils.Destroy(this.Data, 0f);
            // Clearing Data makes IsValid false and GetSharedHash return 0 from now on.
            this.Data = null;
        }

        public int GetSharedHash()
        {
            if(this.Data != null)
            {
                return this.Data.GetHashCode();
            }

            return 0;
        }

        public bool IsValid()
        {
            return this.Data != null;
        }
    }
}
