namespace TaldaRio
{
    /// <summary>
    /// Immutable two-value tuple with value equality (usable as a dictionary key).
    /// </summary>
    public class Pair<T1, T2>
    {
        public readonly T1 First;
        public readonly T2 Second;

        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public override bool Equals(object obj)
        {
            var p = obj as Pair<T1, T2>;
            return p != null && Equals(First, p.First) && Equals(Second, p.Second);
        }

        public override int GetHashCode()
        {
            return (First == null ? 0 : First.GetHashCode()) * 31 + (Second == null ? 0 : Second.GetHashCode());
        }

        public override string ToString()
        {
            return "(" + First + ", " + Second + ")";
        }
    }

    /// <summary>
    /// Mutable twin of Pair; its hash changes when a field changes, so an instance must not be
    /// mutated while it is a dictionary key.
    /// </summary>
    public class PairMutable<T1, T2>
    {
        public T1 First;
        public T2 Second;

        public PairMutable()
        {
        }

        public PairMutable(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public override bool Equals(object obj)
        {
            var p = obj as PairMutable<T1, T2>;
            return p != null && Equals(First, p.First) && Equals(Second, p.Second);
        }

        public override int GetHashCode()
        {
            return (First == null ? 0 : First.GetHashCode()) * 31 + (Second == null ? 0 : Second.GetHashCode());
        }
    }
}
