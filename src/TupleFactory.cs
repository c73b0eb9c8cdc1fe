using TaldaRio;

/// <summary>
/// Constructs tuples.
/// </summary>
public static class TupleFactory
{
    /// <summary>
    /// Instantiates a typed Tuple3 (equivalent to System.Tuple or F# tuple) which allows types to be
    /// inferred automatically.
    /// </summary>
    public static Tuple3<T1, T2, T3> Create<T1, T2, T3>(T1 a, T2 b, T3 c)
    {
        return new Tuple3<T1, T2, T3>(a, b, c);
    }

    /// <summary>
    /// Same as above for two values; lets the compiler infer T1 and T2 from the arguments.
    /// </summary>
    public static Pair<T1, T2> Create<T1, T2>(T1 a, T2 b)
    {
        return new Pair<T1, T2>(a, b);
    }
}
