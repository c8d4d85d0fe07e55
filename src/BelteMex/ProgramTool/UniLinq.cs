/*
 * Provides eager versions of common LINQ operators as extension methods. Where, Select and OrderBy
 * run through the whole sequence at once and return an array instead of a deferred query, and the
 * aggregate methods use their first element as the starting value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BelteMex.ProgramTool
{
    public static class UniLinq
    {
        /// <summary>
        /// Folds with func starting from the first element rather than from default(T). An empty
        /// sequence returns default(T), and a single element is returned unchanged. Example:
        /// [1,2,3] with (a,b)=&gt;a+b gives 1, then 3, then 6.
        /// </summary>
        public static T Sum<T>(this IEnumerable<T> list, Func<T, T, T> func)
        {
            T result = default(T);
            bool first = true;
            foreach (T t in list)
            {
                if (first)
                {
                    result = t;
                    first = false;
                    continue;
                }
                result = func(result, t);

            }
            return result;
        }

        public static IEnumerable<T> Where<T>(this IEnumerable<T> list, Func<T, bool> func)
        {
            List<T> res = new List<T>();
            foreach (T t in list)
            {
                if (func(t))
                {
                    res.Add(t);
                }
            }
            return res.ToArray();
        }

        public static IEnumerable<T2> Select<T, T2>(
            this IEnumerable<T> list,
            Func<T, T2> selectFunc)
        {
            List<T2> res = new List<T2>();
            foreach (T t in list)
            {
                res.Add(selectFunc(t));

            }
            return res.ToArray();
        }

        /// <summary>
        /// Copies the input and sorts it with List.Sort, which is not stable, so elements with
        /// equal keys may change their relative order. selectFunc runs on both sides of every
        /// comparison, so it is called many times for each element.
        /// </summary>
        public static IEnumerable<T> OrderBy<T, T2>(
            this IEnumerable<T> list,
            Func<T, T2> selectFunc)where T2:IComparable
        {
            List<T> res = new List<T>(list);
            res.Sort((x, y) =>
                {
                    return selectFunc(x).CompareTo(selectFunc(y));
                });

            return res.ToArray();
        }

        public static void Foreach<T>(this IEnumerable<T> list, Action<T> act)
        {
            foreach (T t in list)
            {
                act(t);
            }
        }

        /// <summary>
        /// Keeps the current best and replaces it only when comparer(best, next) is negative, so
        /// among ties the first is kept. An empty sequence returns default(T). Example: 3, 7, 7
        /// with a plain int comparison returns the first 7.
        /// </summary>
        public static T Max<T>(
            this IEnumerable<T> list,
            Func<T, T, int> comparer
            )
        {
            T res = default(T);
            bool first = true;
            foreach (T t in list)
            {
                if (first)
                {
                    res = t;
                    first = false;
                    continue;
                }
                else
                {
                    if (comparer(res, t) < 0)
                    {
                        res = t;
                    }
                }
            }
            return res;

        }

        /// <summary>
        /// Mirror of Max: the current element is replaced only when comparer(best, next) is
        /// positive, so ties also keep the first.
        /// </summary>
        public static T Min<T>(
            this IEnumerable<T> list,
            Func<T, T, int> comparer
            )
        {
            T res = default(T);
            bool first = true;
            foreach (T t in list)
            {
                if (first)
                {
                    res = t;
                    first = false;
                    continue;
                }
                else
                {
                    if (comparer(res, t) > 0)
                    {
                        res = t;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// True for an empty sequence; stops at the first element that fails.
        /// </summary>
        public static bool All<T>(this IEnumerable<T> list, Func<T, bool> predicate)
        {
            foreach (T t in list)
            {
                if (predicate(t) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// False for an empty sequence; stops at the first match.
        /// </summary>
        public static bool Any<T>(this IEnumerable<T> list, Func<T, bool> predicate)
        {
            foreach (T t in list)
            {
                if (predicate(t))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Uses object.Equals, so a null matches a null, and value types are compared after boxing.
        /// </summary>
        public static bool Contains<T>(this IEnumerable<T> list, T value)
        {
            foreach (T val in list)
            {
                if (object.Equals(val, value))
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Returns the first element, or default(T) for an empty sequence.
        /// </summary>
        public static T FirstOrDefault<T>(this IEnumerable<T> list)
        {
            foreach (T t in list)
            {
                return t;
            }
            return default(T);
        }
    }
}
