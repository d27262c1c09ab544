/*
 * Provides LINQ-style helpers: a conversion to a Photon Hashtable keyed by index, filtering and
 * casting of resources, string joining, shuffling, eager iteration, distinct-by-key, null-safe
 * delegate calls and a digit sum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Island {
	public static class IEnumerableExtensions {
		public static ExitGames.Client.Photon.Hashtable ToHash<T>(this IEnumerable<T> source) {
			var table = new ExitGames.Client.Photon.Hashtable ();
			// Keys run 0 to n-1. Count and ElementAt are called on each pass, so a non-list source
			// is enumerated again every time.
			for (int i = 0; i < source.Count (); ++i) {
				table.Add (i, source.ElementAt (i));
			}
            return table;
		}

		public static IEnumerable<T> Extract<T>(this IEnumerable<ResourcePair> source) where T: IResource {
			// Pairs whose conversion returns null are dropped, and the cast throws if the concrete
			// type is not T.
			return source.Select (r => r.ToConcreteResource ()).Where (c => c != null).Select (c => (T)c);
		}

		public static string StringJoin(this IEnumerable<string> source, string separator = "") {
			// Aggregate without a seed throws on an empty source. For example, {"a","b","c"} with
			// "," gives "a,b,c".
			return source.Aggregate((a, b) => a + separator + b);
		}

		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source) {
			System.Random rng = new System.Random();
			int n = source.Count();
			T[] res = source.ToArray();
			// Fisher–Yates shuffle: moving from the end, each slot n swaps with a random index k
			// in 0..n. The source itself is left unchanged because it was copied by ToArray.
			while (n > 1) {
				n--;
				int k = rng.Next(n + 1);
				T temp = res[k];
				res[k] = res[n];
				res[n] = temp;
			}
			return res;
		}

		public static int ExSum(this IEnumerable<int> source) {
			var total = 0;
			foreach (var value in source) {
				total += value;
			}
			return total;
		}

		/// <summary>
		/// Runs the callback eagerly over every item and then returns the same source reference.
		/// </summary>
		public static IEnumerable<T> Do<T>(this IEnumerable<T> source, Action<T> callback) {
			foreach (var item in source) {
				callback (item);
			}
			return source;
		}

		public static IList<T> Do<T>(this IList<T> source, Action<T, int> callback) {
			for (int i = 0; i < source.Count; i++) {
				callback (source [i], i);
			}
			return source;
		}

		public static IEnumerable<T> Distinct<T, TR>(this IEnumerable<T> source, Func<T, TR> selector) {
			var dic = new Dictionary<TR, T>();
			foreach (var value in source) {
				var key = selector (value);
				// The first item for each key is kept and later duplicates are ignored.
				if (!dic.ContainsKey (key)) {
					dic.Add (key, value);
				}
			}
			return dic.Select (kvp => kvp.Value);
		}

		public static void Call(this Action action) {
            if(action != null) {
                action();
            }
		}

		public static void Call<T>(this Action<T> action, T param) {
            if(action != null) {
                action(param);
            }
        }

		public static TR Conv<T, TR>(this T value, Func<T, TR> converter) {
			return converter(value);
		}

		// 桁数全てを足して返す
		public static int Sum(this int value) {
			// For example, 472 gives 4+7+2 = 13.
			return value.ToString ().Aggregate (0, (total, c) => total = total + int.Parse (c.ToString ()));
		}
	}
}
