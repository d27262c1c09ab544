/*
 * Applies shake and short approach moves to the transform this component sits on, treating origin
 * and identity as its local rest pose. Every effect first calls Stop or DisposeCurrentEffect,
 * which disposes all running subscriptions in the shared CompositeDisposable and replaces it, so
 * one effect runs at a time. Earthquake shakes until stopped, and Impact shakes for seven ticks
 * with shrinking amplitude before resetting. The CloseTo overloads and ResetPosition drive a
 * 1.5-second eased interpolation from summed frame deltas and emit once when it ends.
 */
namespace Island.Tutorial
{
	using System;
	using UnityEngine;
	using UniRx;
	using DG.Tweening;

	public class TutorialEffectCamera : MyMonoBehaviour {

		protected Transform kcamera { get { return myTransform; } }
		protected CompositeDisposable disposables = new CompositeDisposable ();
		protected Vector3 origin = Vector3.zero;
		protected Quaternion identity = Quaternion.identity;

		protected override void Awake ()
		{
			base.Awake ();
		}

		public void Earthquake (float size = 0.05f)
		{
			Stop ();

			// Ticks at once and then every 0.03 s. Seeding Random with the tick index gives the
			// same offsets for each tick on every run. Each axis offset is 0 to 0.9 times size,
			// never negative, and AddTo(this) also ends the shake when the GameObject is
			// destroyed.
			Observable.Timer (TimeSpan.Zero, TimeSpan.FromSeconds (0.03))
				.Subscribe (a => {
					System.Random rand = new System.Random((int)a);
					float rx = rand.Next(0,10)*0.1f;
					float ry = rand.Next(0,10)*0.1f;
					float rz = rand.Next(0,10)*0.1f;
					
					kcamera.localPosition = origin + new Vector3 (size * rx, size * ry, size * rz);
				}).AddTo (disposables).AddTo (this);
		}

		public void Impact (float size = 0.4f)
		{
			Stop ();

			System.Random random = new System.Random ();
			Observable.Timer (TimeSpan.Zero, TimeSpan.FromSeconds (0.03))
				.Take (7)
				.Subscribe (i => {
					// The fade factor drops from 1 at tick 0 to 1/7 at tick 6, so with size 0.4
					// the largest per-axis offset shrinks from 0.36 to about 0.05.
					float m = (7f-i)/7f;
					float rx = random.Next(0,10)*0.1f*m;
					float ry = random.Next(0,10)*0.1f*m;
					float rz = random.Next(0,10)*0.1f*m;
					
					kcamera.localPosition = origin + new Vector3 (size * rx, size * ry, size * rz);
				}, e => {
				}, () => {
					// On completion, returns to the rest pose.
					Stop ();
				})
				.AddTo (disposables);
		}

		public IObservable<Unit> CloseTo(Transform target)
		{
			Stop ();

			// Scan sums frame deltas into elapsed seconds. TakeWhile completes on the first sum of
			// 1.5 or more, so the last applied kt is computed from a time under 1.5.
			var elapsedTime = Observable.EveryUpdate()
				.Select(_=>Time.deltaTime)
				.Scan(0f,(a,b) => a+b);
			
			var start = kcamera.position;
			// Ends 80% of the way to the target, rotated to look at it from the starting point.
			var end = Vector3.Lerp(kcamera.position, target.position, 0.8f);
			var from = kcamera.rotation;
			var to = Quaternion.LookRotation(target.position - kcamera.position);
			
			Subject<Unit> result = new Subject<Unit> ();

			elapsedTime.TakeWhile(t=>t<1.5f)
				.Subscribe (t=>{
					Debug.Log(t);
					var kt =  Easing.EaseInOutQuad(t, 0f, 1f, 1.5f);
					kcamera.position = Vector3.Lerp(start, end, kt);
					kcamera.rotation = Quaternion.Lerp(from, to, kt);
				}, ()=>{  // finish
					result.OnNext(Unit.Default);
					result.OnCompleted();
				}).AddTo (disposables);

			return result.AsObservable();
		}

		public IObservable<Unit> CloseTo(Island.Quest.ObjectBase target)
		{
			Stop ();
			
			var elapsedTime = Observable.EveryUpdate()
				.Select(_=>Time.deltaTime)
					.Scan(0f,(a,b) => a+b);
			
			var start = kcamera.position;
			// Same approach as the Transform overload, aimed at the object's TargetPoint.
			var end = Vector3.Lerp(kcamera.position, target.TargetPoint.Position, 0.8f);
			var from = kcamera.rotation;
			var to = Quaternion.LookRotation(target.TargetPoint.Position - kcamera.position);
			
			Subject<Unit> result = new Subject<Unit> ();
			
			elapsedTime.TakeWhile(t=>t<1.5f)
					.Subscribe (t=>{
					var kt =  Easing.EaseInOutQuad(t, 0f, 1f, 1.5f);
					kcamera.position = Vector3.Lerp(start, end, kt);
					kcamera.rotation = Quaternion.Lerp(from, to, kt);
				}, ()=>{  // finish
					result.OnNext(Unit.Default);
					result.OnCompleted();
				}).AddTo (disposables);
			
			return result.AsObservable();
		}

		public IObservable<Unit> ResetPosition()
		{
			// Cancels without snapping, so the camera eases back to the rest pose from wherever
			// the last effect left it.
			DisposeCurrentEffect ();

			var elapsedTime = Observable.EveryUpdate()
				.Select(_=>Time.deltaTime)
					.Scan(0f,(a,b) => a+b);
			
			var start = kcamera.localPosition;
			var end = origin;
			var from = kcamera.localRotation;
			var to = Quaternion.identity;
			
			Subject<Unit> result = new Subject<Unit> ();
			
			elapsedTime.TakeWhile(t=>t<1.5f)
					.Subscribe (t=>{
					var kt =  Easing.EaseInOutQuad(t, 0f, 1f, 1.5f);
					kcamera.localPosition = Vector3.Lerp(start, end, kt);
					kcamera.localRotation = Quaternion.Lerp(from, to, kt);
				}, ()=>{  // finish
					result.OnNext(Unit.Default);
					result.OnCompleted();
				}).AddTo (disposables);
			
			return result.AsObservable();
		}

		private void DisposeCurrentEffect ()
		{
			disposables.Dispose ();
			disposables = new CompositeDisposable ();
		}

		public void Stop ()
		{
			DisposeCurrentEffect ();
			kcamera.localPosition = origin;
			kcamera.localRotation = identity;
		}
		
	}
}
