/*
 * Stacks SlotBox objects on this transform and animates them. Lay flies a box to the next slot and
 * squashes the tower; CombineStart sends the stacked boxes to a line target one after another and
 * destroys them; Cancel shrinks and destroys them. The sets list holds the stacked boxes and gives
 * each new box its height. CombineStart and Cancel empty it before animating, so later Lay calls
 * start again at the bottom.
 */
using DG.Tweening;
using System.Linq;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Island.UI.Base
{
	public class SlotTower : MyMonoBehaviour
	{
		[SerializeField] public Transform PopTarget;
		public float LayDuration = .75f;
		public float ExecuteDuration = .25f;
		List<SlotBox> sets = new List<SlotBox>();

		public IObservable<Unit> Lay(SlotBox box)
		{
			if (box == null)
			{
				return Observable.Return(Unit.Default);
			}
			var trans = box.transform;
			// Setting parent keeps the world position, so from is the box's current place in this
			// tower's local space.
			trans.parent = cachedTransform;
			Vector3 from = trans.localPosition;
			var x = UnityEngine.Random.Range(-6f, 6f);
			// Each stacked box adds 72 of height, so the third box (Count 2) lands at y 144, with
			// a random sideways offset between -6 and 6.
			Vector3 to = new Vector3(x, 72 * sets.Count, 0);
			sets.Add(box);
			var connection = new Subject<Unit>();
			// Adds up deltaTime each frame and stops once the total reaches LayDuration, then the
			// completion handler snaps the box to its end.
			IObservable<float> observable = Observable.TakeWhile(Observable.Scan(Observable.Select(Observable.EveryUpdate(), _ => Time.deltaTime), 0f, (a, b) => a + b), elapsed => elapsed < LayDuration);
			observable.Subscribe(delegate(float elapsed)
			{
				float num = Easing.EaseInOutQuad(elapsed, 0f, 1f, LayDuration);
				Vector3 localPosition = Vector3.Lerp(from, to, num);
				// Height uses its own curve instead of the quadratic one used for x and z.
				localPosition.y = this.CustomEasing(elapsed, from.y, to.y - from.y, LayDuration);
				trans.localPosition = localPosition;
			}, delegate()
			{
				trans.localPosition = to;
				cachedTransform.DOScaleY(0.5f, 0.2f).OnComplete(delegate
				{
					cachedTransform.DOScaleY(1f, 0.2f);
					// Fires when the squash reaches half height, as the scale starts back to 1. A
					// Subject does not replay, so callers must subscribe to the result at once.
					connection.OnNext(Unit.Default);
					connection.OnCompleted();
				});
			});
			return connection.AsObservable();
		}

		public IObservable<Unit> CombineStart(Transform line)
		{
			Debug.Log("CombineStart");
			if (sets.Count == 0)
			{
				return Observable.Return(Unit.Default);
			}
			var orig = sets.ToList();
			sets.Clear();

			var connection = new Subject<Unit>();
			// The timer fires at once and then every 130 ms, Count times, so i indexes each box in
			// turn. With three boxes and ExecuteDuration .25, the moves start at 0, 130 and 260
			// ms.
			Observable.Take(Observable.Timer(TimeSpan.Zero, TimeSpan.FromMilliseconds(130.0)), orig.Count).Subscribe(delegate(long i)
			{
				orig[(int)i].transform.DOScale(Vector3.one * 0.5f, ExecuteDuration);
				orig[(int)i].transform.DOMove(line.position, ExecuteDuration, false).OnComplete(delegate
				{
					UnityEngine.Object.Destroy(orig[(int)i].gameObject);
					// All moves last equally long and start in index order, so the last index
					// finishing means every box has arrived.
					if (i == orig.Count - 1)
					{
						connection.OnNext(Unit.Default);
						connection.OnCompleted();
					}
					(PopTarget ?? line).DOScale(Vector3.one * 1.1f, 0.2f).OnComplete(delegate
					{
						(PopTarget ?? line).DOScale(Vector3.one, 0.2f);
					});
				});
			});
			return connection.AsObservable();
		}

		public IObservable<Unit> Cancel()
		{
			if (sets.Count == 0)
			{
				return Observable.Return(Unit.Default);
			}
			var orig = sets.ToList();
			sets.Clear();

			Tween tween = null;
			for (int i = 0; i < orig.Count; i++)
			{
				var box = orig[i];
				tween = box.transform
					.DOScale(Vector3.zero, 0.3f)
					.SetEase(Ease.InOutElastic)
					.OnComplete(delegate
					{
						UnityEngine.Object.Destroy(box.gameObject);
					});
			}
			// The result comes from the last box's tween; all the tweens share the 0.3 s length.
			return tween.AsObservable();
		}

		/// <summary>
		/// Polynomial in t/d whose coefficients sum to 1, so it gives b at t = 0 and b + c at t =
		/// d. At t = d/2 it gives about b - 0.32c.
		/// </summary>
		private float CustomEasing(float t, float b, float c, float d)
		{
			float num = t / d;
			return b + c * (4.75f * num * num * num * num * num + -11.55f * num * num * num * num + 8.4f * num * num * num + 2f * num * num + -2.6f * num);
		}
	}
}
