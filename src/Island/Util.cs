using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UniRx;
using UnityEngine;
using Island.UI;

namespace Island
{
	/// <summary>
	/// Helpers shared by every scene: prefab loading, clamping, time formats, hashing and the
	/// import of the player's top data.
	/// </summary>
	public static partial class Util
	{
		public struct MomentumResult
		{
			public float destination;
			public float duration;
		}

		/// <summary>
		/// Glide deceleration in units per second squared used by Momentum.
		/// </summary>
		const float MomentumDeceleration = 40f;

		/// <summary>
		/// Loads a prefab (cache or Resources) and instantiates it; null with an error log when no
		/// prefab has that path.
		/// </summary>
		public static GameObject Instantiate(string path)
		{
			var prefab = Pool.Load<GameObject>(path);
			if (prefab == null) {
				Debug.LogError("Prefab not found: " + path);
				return null;
			}
			return (GameObject)UnityEngine.Object.Instantiate(prefab);
		}

		public static GameObject Instantiate(string path, Vector3 position, Quaternion rotation)
		{
			var prefab = Pool.Load<GameObject>(path);
			if (prefab == null) {
				Debug.LogError("Prefab not found: " + path);
				return null;
			}
			return (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
		}

		/// <summary>
		/// Instantiates a prefab that an asset bundle put in the cache beforehand.
		/// </summary>
		public static GameObject InstantiateFromBundle(string path)
		{
			return (GameObject)UnityEngine.Object.Instantiate(Pool.LoadFromBundle<GameObject>(path));
		}

		public static float Range(this float value, float min, float max)
		{
			return Mathf.Clamp(value, min, max);
		}

		public static int Range(this int value, int min, int max)
		{
			return Mathf.Clamp(value, min, max);
		}

		/// <summary>
		/// Where a drag released at current, after moving from start in duration seconds, glides
		/// to and how long the glide lasts, slowing down evenly.
		/// </summary>
		public static MomentumResult Momentum(float current, float start, float duration)
		{
			var velocity = duration > 0 ? (current - start) / duration : 0f;
			var glide = Mathf.Abs(velocity) / MomentumDeceleration;
			return new MomentumResult { destination = current + velocity * glide / 2, duration = glide };
		}

		public static bool JsonDataContainsKey(JsonData json, string key)
		{
			return json != null && json.IsObject && json.ContainsKey(key);
		}

		/// <summary>
		/// The two largest units of a span as value/unit pairs, e.g. 5400 gives
		/// { "1", "時間", "30", "分" }; negative seconds count as 0.
		/// </summary>
		public static string[] SecondsToFormattedArray(int seconds)
		{
			seconds = Mathf.Max(0, seconds);
			int days = seconds / 86400, hours = seconds / 3600 % 24, minutes = seconds / 60 % 60, secs = seconds % 60;
			if (days > 0) return new[] { days.ToString(), "日", hours.ToString(), "時間" };
			if (hours > 0) return new[] { hours.ToString(), "時間", minutes.ToString(), "分" };
			return new[] { minutes.ToString(), "分", secs.ToString(), "秒" };
		}

		/// <summary>
		/// The same two units in one string, e.g. "1時間30分".
		/// </summary>
		public static string SecondsToFormattedString(int seconds)
		{
			return string.Concat(SecondsToFormattedArray(seconds));
		}

		/// <summary>
		/// Seconds since subscription, emitted once per frame.
		/// </summary>
		public static IObservable<float> ElapsedStream()
		{
			return Observable.EveryUpdate()
				.Select(_ => Time.deltaTime)
				.Scan(0f, (a, b) => a + b);
		}

		/// <summary>
		/// First descendant of root (root included) with the given name, searched depth-first.
		/// </summary>
		public static Transform FindChild(Transform root, string name)
		{
			if (root == null) return null;
			if (root.name == name) return root;
			for (int i = 0; i < root.childCount; i++) {
				var found = FindChild(root.GetChild(i), name);
				if (found != null) return found;
			}
			return null;
		}

		public static void ChangeLayer(GameObject go, int layer)
		{
			ChangeLayer(go.transform, layer);
		}

		public static void ChangeLayer(Transform root, int layer)
		{
			root.gameObject.layer = layer;
			for (int i = 0; i < root.childCount; i++) {
				ChangeLayer(root.GetChild(i), layer);
			}
		}

		public static int Sum(IEnumerable<int> values)
		{
			return values.Aggregate(0, (a, b) => a + b);
		}

		/// <summary>
		/// Lower-case hex SHA-256 of the UTF-8 text.
		/// </summary>
		public static string sha256(string text)
		{
			using (var sha = SHA256.Create()) {
				var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
				return string.Concat(hash.Select(b => b.ToString("x2")));
			}
		}

		/// <summary>
		/// Tells the player something went wrong without stopping the caller.
		/// </summary>
		public static void Message(string message)
		{
			Debug.LogWarning(message);
			MessageNotice.Instance.Show(message);
		}

		public static void WaitForAWhile(float duration, Action func)
		{
			SingletonMonobehaviour.Instance.WaitForAWhile(duration, func);
		}

		public static string GetItemTexturePath(int item_id)
		{
			return "Images/Item/item_" + item_id;
		}

		/// <summary>
		/// A quad showing the item's picture, for billboards over camp objects.
		/// </summary>
		public static GameObject GetItemSpriteQuad(int item_id)
		{
			var quad = Instantiate("Prefabs/Base/ItemQuad");
			if (quad == null) return null;
			var texture = Pool.Load<Texture2D>(GetItemTexturePath(item_id));
			var renderer = quad.GetComponent<MeshRenderer>();
			if (renderer != null && texture != null) renderer.material.mainTexture = texture;
			return quad;
		}

		/// <summary>
		/// Tension level shown as an icon: 0-19 is level 1, 20-39 level 2, and so on.
		/// </summary>
		public static int ConvertTensionToTensionLv(int tension)
		{
			return tension / 20 + 1;
		}

		public static string GetTensionSpriteName(int tensionLv)
		{
			return "icon_tention_" + tensionLv;
		}

		/// <summary>
		/// Item pairs with the same id merged into one, in order of first appearance.
		/// </summary>
		public static IEnumerable<ItemPair> GetNormalizedPairs(this IEnumerable<ItemPair> pairs)
		{
			return pairs.GroupBy(p => p.item_id).Select(g => new ItemPair(g.Key, g.Sum(p => p.amount)));
		}

		public static void Each<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source) action(item);
		}

		public static IEnumerable<T> AsSafeEnumerable<T>(this T[] array)
		{
			return array ?? Enumerable.Empty<T>();
		}

		/// <summary>
		/// Holds back the source's values until trigger first emits, then sends them in order and
		/// passes later ones straight on.
		/// </summary>
		public static IObservable<T> DelayUntil<T, TTrigger>(this IObservable<T> source, IObservable<TTrigger> trigger)
		{
			return Observable.Create<T>(observer => {
				var held = new List<T>();
				var open = false;
				var disposables = new CompositeDisposable();
				trigger.Take(1).Subscribe(_ => {
					open = true;
					foreach (var value in held) observer.OnNext(value);
					held.Clear();
				}, observer.OnError).AddTo(disposables);
				source.Subscribe(value => {
					if (open) observer.OnNext(value);
					else held.Add(value);
				}, observer.OnError, observer.OnCompleted).AddTo(disposables);
				return disposables;
			});
		}
	}
}
