using System;
using UnityEngine;
using UniRx;

namespace Island.Quest
{
	/// <summary>
	/// Plays a character's named clips and reports their timings: Begin when a clip starts, Impact at
	/// its hit point (half way) and End when it has run its length (clips clamp on their last frame).
	/// Each Play gets an id so callers can wait for the clip they started.
	/// </summary>
	public abstract class Animation : MonoBehaviour
	{
		public UnityEngine.Animation myAnimation;
		protected Transform myTransform;

		readonly Subject<Tuple<AnimationTimings, int>> timings = new Subject<Tuple<AnimationTimings, int>>();
		int playId;
		bool impacted;
		bool ended = true;

		public string PlayingName { get; private set; }

		public AnimationState Playing
		{
			get { return PlayingName == null ? null : myAnimation[PlayingName]; }
		}

		public bool IsPlaying
		{
			get { return PlayingName != null && myAnimation.IsPlaying(PlayingName); }
		}

		protected virtual void Awake()
		{
			myTransform = transform;
			myAnimation = GetComponent<UnityEngine.Animation>() ?? gameObject.AddComponent<UnityEngine.Animation>();
		}

		public virtual void LoadResources()
		{
		}

		/// <summary>
		/// Starts a clip and returns its play id. Without restart, the clip already playing goes on and
		/// keeps its id.
		/// </summary>
		public int Play(string name, bool restart = true)
		{
			if (string.IsNullOrEmpty(name)) return playId;
			if (!restart && name == PlayingName && IsPlaying) return playId;
			if (!ended) Notify(AnimationTimings.End);
			playId++;
			PlayingName = name;
			impacted = false;
			ended = false;
			myAnimation.Stop();
			myAnimation.Play(name);
			Begin();
			Notify(AnimationTimings.Begin);
			return playId;
		}

		/// <summary>
		/// Emits the play id once when that play reaches the timing.
		/// </summary>
		public IObservable<int> Observe(AnimationTimings timing, int id)
		{
			return timings.Where(t => t.Item1 == timing && t.Item2 == id).Select(t => t.Item2).Take(1);
		}

		protected virtual void Update()
		{
			if (ended || PlayingName == null) return;
			var state = myAnimation[PlayingName];
			if (!impacted && (!state.enabled || state.time >= state.length / 2))
			{
				impacted = true;
				Impact();
				Notify(AnimationTimings.Impact);
			}
			if (!state.enabled || state.time >= state.length)
			{
				ended = true;
				End();
				Notify(AnimationTimings.End);
			}
		}

		void Notify(AnimationTimings timing)
		{
			if (timing == AnimationTimings.End) ended = true;
			timings.OnNext(Tuple.Create(timing, playId));
		}

		protected virtual void Begin()
		{
		}

		protected virtual void Impact()
		{
		}

		protected virtual void End()
		{
		}

		/// <summary>
		/// Depth-first search for a bone by name under root.
		/// </summary>
		public Transform SearchBone(Transform root, string name)
		{
			if (root.name == name) return root;
			foreach (Transform child in root)
			{
				var found = SearchBone(child, name);
				if (found != null) return found;
			}
			return null;
		}
	}
}
