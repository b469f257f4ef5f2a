/*
 * Extension methods for List searching, filtering, conversion and removal, plus a LINQ-style Zip.
 * Each walks its input in order with a plain loop, and only RemoveAll changes the list it is
 * given. Where List has an instance method with the same name and a matching signature, the
 * compiler picks that method over these.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

/* Extensions file that adds common List, IEnumerable functions that come with .NET 2.0 and up but not in the 
 * Xbox 360 platform Compact Framework */

namespace Engine
{

    public static class X360Extensions
    {

        /// <summary>
        /// Returns the first match, or default(T) when nothing matches. For value types, a missing
        /// match looks the same as a stored default.
        /// </summary>
        public static T Find<T>(this List<T> obj, Predicate<T> match)
        {
            foreach (T val in obj)
            {
                if (match(val)) return val;
            }
            return default(T);
        }

        public static int FindIndex<T>(this List<T> obj, Predicate<T> match)
        {
            int idx = 0;
            foreach (T val in obj)
            {
                if (match(val)) return idx;
                idx++;
            }
            // -1 means no element matched.
            return -1;
        }

        public static List<T> FindAll<T>(this List<T> obj, Predicate<T> match)
        {
            List<T> newList = new List<T>();
            foreach (T val in obj)
            {
                if (match(val)) newList.Add(val);
            }
            return newList;
        }

        public static void RemoveAll<T>(this List<T> obj, Predicate<T> match)
        {
            // requires O(N^2)
            for (Int32 j = 0; j < obj.Count; )
            {
                if (match(obj[j]))
                    obj.RemoveAt(j);
                else
                    j++;
            }
        }

        public static List<TOutput> ConvertAll<T, TOutput>(this List<T> obj, Converter<T, TOutput> converter)
        {
            List<TOutput> list = new List<TOutput>();
            foreach (T val in obj)
            {
                list.Add(converter(val));
            }
            return list;
        }


        /* LINQ that comes with .NET 4.0 but not Compact Framework */
        #region from LINQ
        public static IEnumerable<TResult> Zip<TFirst, TSecond, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> resultSelector)
        {
            // Runs lazily, stops at the shorter sequence, and disposes both enumerators even if
            // the caller stops early.
            using (IEnumerator<TFirst> e1 = first.GetEnumerator())
            using (IEnumerator<TSecond> e2 = second.GetEnumerator())
                while (e1.MoveNext() && e2.MoveNext())
                    yield return resultSelector(e1.Current, e2.Current);
        }
        #endregion

        /// <summary>
        /// Inside this class the name Converter resolves to this nested delegate, so ConvertAll
        /// takes this type, and a lambda converts to it directly.
        /// </summary>
        public delegate TOutput Converter<TInput, TOutput>(TInput input);
    }
}
