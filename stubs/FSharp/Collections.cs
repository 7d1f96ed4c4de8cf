// Stand-in for the old F# runtime's Microsoft.FSharp.Collections: the immutable list and the
// List/Array/Seq module functions that the interpreter calls, throwing where F#'s do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.OptimizedClosures;

namespace Microsoft.FSharp.Collections
{
    /// <summary>F#'s immutable list: empty, or a head and a tail; equal when the items are.</summary>
    public abstract class List<T> : IEnumerable<T>
    {
        public static readonly List<T> uniq_Empty = new _Empty();

        public sealed class _Empty : List<T>
        {
        }

        public sealed class _Cons : List<T>
        {
            public readonly T __Head;
            public readonly List<T> __Tail;

            public _Cons(T head, List<T> tail)
            {
                __Head = head;
                __Tail = tail;
            }
        }

        public static List<T> Of(IEnumerable<T> items)
        {
            List<T> list = uniq_Empty;
            foreach (T item in items.Reverse())
                list = new _Cons(item, list);
            return list;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (_Cons cell = this as _Cons; cell != null; cell = cell.__Tail as _Cons)
                yield return cell.__Head;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Items are compared with their own Equals, so two lists that hold equal arrays are
        /// unequal here, whereas F#'s structural equality compares arrays item by item.
        /// </summary>
        public override bool Equals(object other)
        {
            return other is List<T> list && this.SequenceEqual(list);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (T item in this)
                hash = hash * 31 + EqualityComparer<T>.Default.GetHashCode(item);
            return hash;
        }
    }

    public static class ListModule
    {
        public static List<U> map<T, U>(FastFunc<T, U> f, List<T> list)
        {
            return List<U>.Of(list.Select(f.Invoke));
        }

        public static TState fold_left<TState, T>(FastFunc2<TState, T, TState> f, TState state, List<T> list)
        {
            return Seq.fold(f, state, list);
        }

        /// <summary>Throws on an empty list.</summary>
        public static T reduce_left<T>(FastFunc2<T, T, T> f, List<T> list)
        {
            return fold_left(f, hd(list), tl(list));
        }

        /// <summary>The index of the first item that satisfies the predicate; throws when none does.</summary>
        public static int find_index<T>(FastFunc<T, bool> predicate, List<T> list)
        {
            int index = 0;
            foreach (T item in list)
            {
                if (predicate.Invoke(item))
                    return index;
                index++;
            }
            throw new KeyNotFoundException("An index satisfying the predicate was not found in the collection");
        }

        public static List<T> rev<T>(List<T> list)
        {
            List<T> reversed = List<T>.uniq_Empty;
            foreach (T item in list)
                reversed = new List<T>._Cons(item, reversed);
            return reversed;
        }

        public static int length<T>(List<T> list)
        {
            return list.Count();
        }

        /// <summary>The item at a 0-based index; throws when the index is outside the list.</summary>
        public static T nth<T>(List<T> list, int index)
        {
            return list.ElementAt(index);
        }

        /// <summary>Throws on an empty list.</summary>
        public static T hd<T>(List<T> list)
        {
            if (list is List<T>._Cons cell)
                return cell.__Head;
            throw new ArgumentException("The input list was empty");
        }

        /// <summary>Throws on an empty list.</summary>
        public static List<T> tl<T>(List<T> list)
        {
            if (list is List<T>._Cons cell)
                return cell.__Tail;
            throw new ArgumentException("The input list was empty");
        }
    }

    public static class ArrayModule
    {
        public static void iter<T>(FastFunc<T, Unit> f, T[] array)
        {
            foreach (T item in array)
                f.Invoke(item);
        }
    }

    public static class Seq
    {
        public static TState fold<TState, T>(FastFunc2<TState, T, TState> f, TState state, IEnumerable<T> items)
        {
            foreach (T item in items)
                state = f.Invoke(state, item);
            return state;
        }
    }
}
