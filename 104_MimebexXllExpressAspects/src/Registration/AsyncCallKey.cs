namespace Mimebex.XllExpress.Aspects.Registration;

/// <summary>
/// Identifies one asynchronous function call: the function name plus the arguments passed to it.
/// </summary>
/// <remarks>
/// <para>
/// Excel keeps async observables alive at the callsite, so one cell produces at most one live
/// subscription. This key is what lets a callsite be recognized in a later recalculation — a
/// re-entered function with the same arguments is the same cell re-computing, not a second cell that
/// must start its own work.
/// </para>
/// <para>
/// Note what is deliberately absent: the caller's address. Keying on it would defeat the point,
/// because a later recalculation re-enters from the same cell and would always miss the cache.
/// Two cells with identical arguments therefore share one computation; the first cell's result is what
/// both receive. An async function whose result depends on where it is entered — not just on its
/// inputs — cannot be supervised this way and should not be written as an async function.
/// </para>
/// <para>
/// State is held in the <see cref="AsyncUdfBridge"/> dictionaries, not per instance.
/// </para>
/// </remarks>
public sealed class AsyncCallKey : System.IEquatable<AsyncCallKey>
{
    private readonly string _functionName;
    private readonly object[] _arguments;
    private readonly int _hash;

    /// <summary>
    /// Initializes a new instance of the <see cref="AsyncCallKey"/> class.
    /// </summary>
    public AsyncCallKey(string functionName, object[] arguments)
    {
        // A null argument list is stored as an empty array, so a call with null arguments and a
        // call with none produce equal keys. A null function name is refused.
        _functionName = functionName ?? throw new System.ArgumentNullException(nameof(functionName));
        _arguments = arguments ?? [];

        System.HashCode hash = new();
        // Hashed with the ordinal comparer to match the ordinal comparison in Equals. Equal keys
        // must hash equal, or dictionary lookups miss.
        hash.Add(_functionName, System.StringComparer.Ordinal);
        foreach (object? argument in _arguments)
        {
            hash.Add(HashOf(argument));
        }

        // The hash is fixed here, but the argument arrays are held by reference, so those arrays
        // must not change while the key sits in a dictionary.
        _hash = hash.ToHashCode();
    }

    /// <inheritdoc/>
    public bool Equals(AsyncCallKey? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Cheap checks come first: differing hashes reject most unequal keys before any element is
        // walked.
        if (_hash != other._hash
            || !System.String.Equals(_functionName, other._functionName, System.StringComparison.Ordinal)
            || _arguments.Length != other._arguments.Length)
        {
            return false;
        }

        for (int i = 0; i < _arguments.Length; i++)
        {
            if (!Same(_arguments[i], other._arguments[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <inheritdoc/>
    public override bool Equals(object? obj) => Equals(obj as AsyncCallKey);

    /// <inheritdoc/>
    public override int GetHashCode() => _hash;

    // Arrays are compared element by element, in both rank-1 and rank-2 form, because Excel hands them
    // over as fresh arrays on every entry: reference equality would never match, and the same call
    // would fail to collapse into one computation. A 1-D object[] is accepted too because callers
    // that assemble a call by hand commonly build rows that way.
    private static bool Same(object a, object b)
    {
        // Shapes must match exactly, so a 1x3 object[,] never equals an object[] of three
        // elements. Nested arrays are compared by recursion.
        if (a is object[,] ma && b is object[,] mb)
        {
            if (ma.GetLength(0) != mb.GetLength(0) || ma.GetLength(1) != mb.GetLength(1))
            {
                return false;
            }

            for (int r = 0; r < ma.GetLength(0); r++)
            {
                for (int c = 0; c < ma.GetLength(1); c++)
                {
                    if (!Same(ma[r, c], mb[r, c]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        if (a is object[] va && b is object[] vb)
        {
            if (va.Length != vb.Length)
            {
                return false;
            }

            for (int i = 0; i < va.Length; i++)
            {
                if (!Same(va[i], vb[i]))
                {
                    return false;
                }
            }

            return true;
        }

        // Equals rather than ==: boxed doubles and strings must compare by value, while objects with
        // no Equals override still fall back to reference equality.
        return System.Object.Equals(a, b);
    }

    /// <summary>
    /// Must agree with Same: keys that Same calls equal must hash equal. Dimensions are folded in,
    /// so a 1x4 and a 2x2 matrix with the same elements in the same order hash differently. Null
    /// hashes to 0.
    /// </summary>
    private static int HashOf(object? value)
    {
        if (value is null)
        {
            return 0;
        }

        if (value is object[,] matrix)
        {
            System.HashCode hash = new();
            hash.Add(matrix.GetLength(0));
            hash.Add(matrix.GetLength(1));
            foreach (object? element in matrix)
            {
                hash.Add(HashOf(element));
            }

            return hash.ToHashCode();
        }

        if (value is object[] vector)
        {
            System.HashCode hash = new();
            hash.Add(vector.Length);
            foreach (object? element in vector)
            {
                hash.Add(HashOf(element));
            }

            return hash.ToHashCode();
        }

        return value.GetHashCode();
    }
}
