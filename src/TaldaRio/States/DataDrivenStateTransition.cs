using System;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio.States
{
    /// <summary>
    /// One outgoing edge: matches a single input atom against Inputs and yields DestinationState or
    /// null.
    /// </summary>
    [Serializable]
    public class DataDrivenStateTransition : Hashable
    {
        public DataDrivenState                  DestinationState;
        public bool                             ReverseInput;
        public List<DataDrivenStateAtomAsset>   Inputs;

        // evaluate the list of inputs with the given
        // index into the collection. Returns the next state to go to,
        // along with an output index.
        public DataDrivenState Eval(List<DataDrivenStateAtom> input, int index, out int outIndex)
        {
            // One input is consumed whether or not it matched, so outIndex is always index + 1,
            // e.g. index 2 gives outIndex 3.
            outIndex = index + 1; // we just moved 1 down the chain
            // An index past the end of the list counts as no match, so a reversed transition fires
            // once input runs out.
            if (input.InRange(index) && Inputs.FindIndex(a => a.Atom.Equals(input[index])) != -1)
            {
                // ReverseInput inverts the test: the edge is taken only when the atom is not among
                // Inputs.
                return ReverseInput ? null : DestinationState;
            }
            else
            {
                return ReverseInput ? DestinationState : null;
            }
        }
    }
}
