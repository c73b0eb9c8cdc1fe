/*
 * A serializable input atom identified by a unique string, which is also written to its hash form
 * under "uniqueId".
 */
using System;
using TaldaRio;
using UnityEngine;

namespace TaldaRio.States
{
    [Serializable]
    public class DataDrivenStateAtom : Hashable
    {
        [HashableField("uniqueId", null, "UniqueId")]
        [SerializeField]
        string uniqueId;

        public string UniqueId
        {
            get
            {
                return uniqueId;
            }
        }

        /// <summary>
        /// Two atoms are equal only if the other object is exactly this type and has the same
        /// UniqueId.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null &&
                obj.GetType() == typeof(DataDrivenStateAtom) &&
                (obj as DataDrivenStateAtom).UniqueId == UniqueId;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The factory is the way to set uniqueId from code.
        /// </summary>
        public static DataDrivenStateAtom Create(string uniqueId)
        {
            DataDrivenStateAtom ret = new DataDrivenStateAtom();
            ret.uniqueId = uniqueId;
            return ret;
        }
    }
}
