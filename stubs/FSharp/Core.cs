// Stand-in for the old F# runtime (Microsoft.FSharp.Core, .Control and .Math): the closures, unit,
// tuples, operators, structural equality and BigNum that the interpreter calls. No registry serves
// this runtime any more; only the members its callers use are here.
using System;
using System.Numerics;

namespace Microsoft.FSharp.Core
{
    /// <summary>A one-argument F# function value.</summary>
    public abstract class FastFunc<T, TResult>
    {
        public abstract TResult Invoke(T arg);
    }

    public class OptimizedClosures
    {
        /// <summary>A two-argument F# function value, applied to both arguments at once.</summary>
        public abstract class FastFunc2<T1, T2, TResult>
        {
            public abstract TResult Invoke(T1 arg1, T2 arg2);
        }
    }

    /// <summary>F#'s unit; its only value is null.</summary>
    public sealed class Unit
    {
    }

    /// <summary>An F# pair, with structural equality.</summary>
    public class Tuple<T1, T2> : System.Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2) : base(item1, item2)
        {
        }
    }

    /// <summary>Thrown where a pattern match has no case for its value.</summary>
    public class MatchFailureException : Exception
    {
        public MatchFailureException(string file, int line, int column)
            : base(string.Format("{0}({1},{2}): match failure", file, line, column))
        {
        }
    }

    public static class Operators
    {
        public static T failwith<T>(string message)
        {
            throw new Exception(message);
        }

        public static Collections.List<T> op_Append<T>(Collections.List<T> first, Collections.List<T> second)
        {
            return Collections.List<T>.Of(System.Linq.Enumerable.Concat(first, second));
        }
    }

    public static class LanguagePrimitives
    {
        public static class HashCompare
        {
            /// <summary>F#'s "=": structural equality.</summary>
            public static bool GenericEqualityIntrinsic<T>(T x, T y)
            {
                return Equals(x, y);
            }
        }
    }
}

namespace Microsoft.FSharp.Control
{
    using Microsoft.FSharp.Core;

    /// <summary>An event as F# code sees it: .NET handlers or F# callbacks.</summary>
    public interface IEvent<TDelegate, TArgs>
    {
        void AddHandler(TDelegate handler);
        void RemoveHandler(TDelegate handler);
        void Add(FastFunc<TArgs, Unit> callback);
    }
}

namespace Microsoft.FSharp.Math
{
    /// <summary>An integer of any size; the work is BigInteger's.</summary>
    public sealed record BigNum(BigInteger Value)
    {
        public static BigNum Parse(string text)
        {
            return new BigNum(BigInteger.Parse(text));
        }

        public static BigNum FromInt(int value)
        {
            return new BigNum(value);
        }

        public static BigNum operator +(BigNum x, BigNum y) { return new BigNum(x.Value + y.Value); }
        public static BigNum operator -(BigNum x, BigNum y) { return new BigNum(x.Value - y.Value); }
        public static BigNum operator *(BigNum x, BigNum y) { return new BigNum(x.Value * y.Value); }
        public static BigNum operator /(BigNum x, BigNum y) { return new BigNum(x.Value / y.Value); }

        public override string ToString()
        {
            return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
