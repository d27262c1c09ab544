// Stand-in for LinqTools (an AOT-safe LINQ-to-Objects library): each method hands on to System.Linq.
// The trailing optional parameter only makes System.Linq win where a file imports both namespaces (Grid.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using L = System.Linq.Enumerable;

namespace LinqTools
{
    public sealed class Unused { Unused() { } }

    public static class Enumerable
    {
        public static IEnumerable<int> Range(int start, int count) { return L.Range(start, count); }
        public static IEnumerable<T> Repeat<T>(T element, int count) { return L.Repeat(element, count); }
        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate, Unused _ = null) { return L.Where(source, predicate); }
        public static IEnumerable<R> Select<T, R>(this IEnumerable<T> source, Func<T, R> selector, Unused _ = null) { return L.Select(source, selector); }
        public static IEnumerable<R> SelectMany<T, R>(this IEnumerable<T> source, Func<T, IEnumerable<R>> selector, Unused _ = null) { return L.SelectMany(source, selector); }
        public static int Count<T>(this IEnumerable<T> source, Unused _ = null) { return L.Count(source); }
        public static int Count<T>(this IEnumerable<T> source, Func<T, bool> predicate, Unused _ = null) { return L.Count(source, predicate); }
        public static T[] ToArray<T>(this IEnumerable<T> source, Unused _ = null) { return L.ToArray(source); }
        public static List<T> ToList<T>(this IEnumerable<T> source, Unused _ = null) { return L.ToList(source); }
        public static Dictionary<K, E> ToDictionary<T, K, E>(this IEnumerable<T> source, Func<T, K> keySelector, Func<T, E> elementSelector, Unused _ = null) { return L.ToDictionary(source, keySelector, elementSelector); }
        public static T First<T>(this IEnumerable<T> source, Unused _ = null) { return L.First(source); }
        public static T First<T>(this IEnumerable<T> source, Func<T, bool> predicate, Unused _ = null) { return L.First(source, predicate); }
        public static T FirstOrDefault<T>(this IEnumerable<T> source, Unused _ = null) { return L.FirstOrDefault(source); }
        public static T FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate, Unused _ = null) { return L.FirstOrDefault(source, predicate); }
        public static T Last<T>(this IEnumerable<T> source, Unused _ = null) { return L.Last(source); }
        public static T LastOrDefault<T>(this IEnumerable<T> source, Unused _ = null) { return L.LastOrDefault(source); }
        public static T Single<T>(this IEnumerable<T> source, Unused _ = null) { return L.Single(source); }
        public static T Single<T>(this IEnumerable<T> source, Func<T, bool> predicate, Unused _ = null) { return L.Single(source, predicate); }
        public static T SingleOrDefault<T>(this IEnumerable<T> source, Unused _ = null) { return L.SingleOrDefault(source); }
        public static T SingleOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate, Unused _ = null) { return L.SingleOrDefault(source, predicate); }
        public static T ElementAtOrDefault<T>(this IEnumerable<T> source, int index, Unused _ = null) { return L.ElementAtOrDefault(source, index); }
        public static bool Any<T>(this IEnumerable<T> source, Func<T, bool> predicate, Unused _ = null) { return L.Any(source, predicate); }
        public static bool All<T>(this IEnumerable<T> source, Func<T, bool> predicate, Unused _ = null) { return L.All(source, predicate); }
        public static bool Contains<T>(this IEnumerable<T> source, T value, Unused _ = null) { return L.Contains(source, value); }
        public static bool SequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second, Unused _ = null) { return L.SequenceEqual(first, second); }
        public static int Sum(this IEnumerable<int> source, Unused _ = null) { return L.Sum(source); }
        public static T Aggregate<T>(this IEnumerable<T> source, Func<T, T, T> func, Unused _ = null) { return L.Aggregate(source, func); }
        public static A Aggregate<T, A>(this IEnumerable<T> source, A seed, Func<A, T, A> func, Unused _ = null) { return L.Aggregate(source, seed, func); }
        public static IOrderedEnumerable<T> OrderBy<T, K>(this IEnumerable<T> source, Func<T, K> keySelector, Unused _ = null) { return L.OrderBy(source, keySelector); }
        public static IOrderedEnumerable<T> OrderByDescending<T, K>(this IEnumerable<T> source, Func<T, K> keySelector, Unused _ = null) { return L.OrderByDescending(source, keySelector); }
        public static IOrderedEnumerable<T> ThenBy<T, K>(this IOrderedEnumerable<T> source, Func<T, K> keySelector, Unused _ = null) { return L.ThenBy(source, keySelector); }
        public static T ElementAt<T>(this IEnumerable<T> source, int index, Unused _ = null) { return L.ElementAt(source, index); }
        public static IEnumerable<T> Union<T>(this IEnumerable<T> first, IEnumerable<T> second, Unused _ = null) { return L.Union(first, second); }
        public static int Min(this IEnumerable<int> source, Unused _ = null) { return L.Min(source); }
        public static IOrderedEnumerable<T> ThenByDescending<T, K>(this IOrderedEnumerable<T> source, Func<T, K> keySelector, Unused _ = null) { return L.ThenByDescending(source, keySelector); }
        public static IEnumerable<IGrouping<K, T>> GroupBy<T, K>(this IEnumerable<T> source, Func<T, K> keySelector, Unused _ = null) { return L.GroupBy(source, keySelector); }
        public static IEnumerable<T> Distinct<T>(this IEnumerable<T> source, Unused _ = null) { return L.Distinct(source); }
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> first, IEnumerable<T> second, Unused _ = null) { return L.Concat(first, second); }
        public static IEnumerable<T> Except<T>(this IEnumerable<T> first, IEnumerable<T> second, Unused _ = null) { return L.Except(first, second); }
    }
}
