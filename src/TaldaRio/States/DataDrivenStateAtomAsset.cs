/*
 * Asset that wraps a single DataDrivenStateAtom and takes its hash code from the wrapped atom
 * instead of from the asset itself.
 */
using UnityEngine;

namespace TaldaRio.States
{
    #region Data Asset 
    public class DataDrivenStateAtomAsset : ScrtiptableAsset<DataDrivenStateAtomAsset>
    {
        [HideInInspector, SerializeField]
        public DataDrivenStateAtom Atom;


        public override int GetHashCode()
        {
            return Atom.GetHashCode();
        }
    }

    #endregion
}
