/*
 * Two generic three-value holders with value equality: Tuple3 has readonly fields, while
 * Tuple3Mutable has writable fields and a parameterless constructor. Both compare component by
 * component with Equals and hash by summing the component hashes.
 */
#region

#endregion

namespace TaldaRio
{
    public class Tuple3<T1, T2, T3>
    {
        public readonly T1 First;
        public readonly T2 Second;
        public readonly T3 Third;

        public Tuple3(T1 first, T2 second, T3 third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        public override bool Equals(object obj)
        {
            var p = obj as Tuple3<T1, T2, T3>;
            return p != null && First.Equals(p.First) && Second.Equals(p.Second) && Third.Equals(p.Third);
        }

        public override int GetHashCode()
        {
            // Summing loses order: with int components, (1, 2, 3) and (3, 2, 1) both hash to 6,
            // though Equals tells them apart.
            return First.GetHashCode() + Second.GetHashCode() + Third.GetHashCode();
        }
    }

    public class Tuple3Mutable<T1, T2, T3>
    {
        public T1 First;
        public T2 Second;
        public T3 Third;

        public Tuple3Mutable()
        {
        }

        public Tuple3Mutable(T1 first, T2 second, T3 third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        public override bool Equals(object obj)
        {
            var p = obj as Tuple3Mutable<T1, T2, T3>;
            return p != null && First.Equals(p.First) && Second.Equals(p.Second) && Third.Equals(p.Third);
        }

        /// <summary>
        /// The hash follows the current fields, so assigning a field changes the hash of an
        /// instance already stored as a dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            return First.GetHashCode() + Second.GetHashCode() + Third.GetHashCode();
        }
    }
}
