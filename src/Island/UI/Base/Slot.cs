/*
 * Runs a drag-to-fill slot panel: a drag start opens a set of up to ten slots for the dragged
 * item, moving the cursor over slots fills them, and the drag end either confirms or cancels.
 * Every visible step (showing or hiding the set, throwing filled slots into a box, laying the box
 * on the tower, combining) is queued as a task returning an observable, and AddTask and
 * CheckNextTask run these tasks strictly one after another. Init must run before SetDragDelegaetes
 * so the limit, getters and drag guard exist. When every set slot is filled and more input
 * remains, the filled set is boxed and a fresh set is shown. On confirm, an asynchronous check
 * chooses between Execute and Cancel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using DG.Tweening;
using System.Linq;

namespace Island.UI.Base
{
	public class Slot: MyMonoBehaviour
	{
		// スロットセットの最大サイズ
		protected const int LayMaxPerSlotSet = 10;

		// 定数
		[SerializeField]
		public Transform destinationAnchor = null;
		[SerializeField]
		public Transform boxAnchor = null;
		[SerializeField]
		public SlotTower tower = null;

		// 変数
		protected Transform slotContainer = null;
		/// <summary>
		/// slots and slotGameObjects share indices, so a raycast hit's GameObject index maps back
		/// to its SlotItem.
		/// </summary>
		protected List<SlotItem> slots = null;
		protected List<GameObject> slotGameObjects = null;
		/// <summary>
		/// True from the start of a queued task until its observable signals; a task that never
		/// signals stalls the queue.
		/// </summary>
		protected bool isTaskRunning = false;
		protected bool canInput = false;
		protected Func<bool> canDragStart = null;
		protected int inputMax = 0;
		protected Func<Island.Master.Item, int> freeInputMaxGetter = null;
		protected Func<Island.Master.Item, int, IObservable<bool>> canExecuteGetter = null;
		/// <summary>
		/// Slots opened so far in the current drag, across all sets; compared with inputMax to
		/// decide whether another set follows.
		/// </summary>
		protected int layingNum = 0;
		/// <summary>
		/// Filled slots already thrown into boxes this drag; this is the count passed to
		/// canExecuteGetter and OnExecute.
		/// </summary>
		protected int inputCount = 0;
		/// <summary>
		/// While true, RecipeSlotComparer reports every hit as changed, so the first slot hit after
		/// Reset passes DistinctUntilChanged even if it equals the previous hit.
		/// </summary>
		protected bool ignoreThrowInLimit = false;
		protected Master.Item currentItem = null;

		// イベント
		Subject<Unit> onOpen = new Subject<Unit>();
		public IObservable<Unit> OnOpen { get { return onOpen.AsObservable(); } }
		Subject<Unit> onEnter = new Subject<Unit>();
		public IObservable<Unit> OnEnter { get { return onEnter.AsObservable(); } }
		Subject<Unit> onLeave = new Subject<Unit>();
		public IObservable<Unit> OnLeave { get { return onLeave.AsObservable(); } }
		Subject<SlotItem> onThrowIn = new Subject<SlotItem>();
		public IObservable<SlotItem> OnThrowIn { get { return onThrowIn.AsObservable(); } }
		Subject<Transform> onBeforeInto = new Subject<Transform>();
		public IObservable<Transform> OnBeforeInto { get { return onBeforeInto.AsObservable(); } }
		Subject<Tuple<Master.Item,int>> onExecute = new Subject<Tuple<Master.Item, int>>();
		public IObservable<Tuple<Master.Item,int>> OnExecute { get { return onExecute.AsObservable(); } }
		
		// Utils
		protected List<Func<IObservable<Unit>>> tasks = new List<Func<IObservable<Unit>>>();
		/// <summary>
		/// Slots without an item are ignored, so a set with no set slots counts as both full and
		/// empty.
		/// </summary>
		protected bool isAllFull { get {
			return this.slots.Where( r => r.IsSet ).All( r => r.IsThrown );
		} }
		protected bool isAllEmpty { get {
			return this.slots.Where( r => r.IsSet ).All( r => !r.IsThrown );
		} }
		protected CompositeDisposable onSetDragDelegatesDisposable = new CompositeDisposable();
		protected CompositeDisposable disposables = new CompositeDisposable();

		protected override void Awake ()
		{
			base.Awake ();

			if(destinationAnchor == null || boxAnchor == null || tower == null)
			{
				throw new Exception("必要なコンポーネントが設定されていません");
			}

			// Setup Slot
			slotContainer = this.transform.Find("Container/Slots");
			// The set is shown and hidden only by tweening this scale.
			slotContainer.localScale = Vector3.zero; // 初期状態では隠しておく
			// Each of Grid/Slot0 to Grid/Slot9 needs a SlotItem, and list index i matches child
			// number i.
			slots = Enumerable.Range(0,LayMaxPerSlotSet).Select( i => slotContainer.Find ("Grid/Slot"+i) ).Select( t => t.GetComponent<SlotItem>() ).ToList();	
			slotGameObjects = slots.Select( r => r.gameObject ).ToList();
		}

		// task に func を追加する
		protected void AddTask( Func<IObservable<Unit>> task )
		{
			tasks.Add( task );
			// If a task is already running, its completion picks up the new task through
			// CheckNextTask.
			if(!isTaskRunning)
				CheckNextTask();
		}

		// 次に実行する func があれば実行して、処理完了後にまた CheckNextTask する。
		protected void CheckNextTask()
		{
			var task = tasks.FirstOrDefault();
			if(task != null)
			{
				// Removed before running, so tasks added while it runs queue up behind it.
				tasks.Remove( task );
				isTaskRunning = true;
				task().Subscribe( () => {
					isTaskRunning = false;
					CheckNextTask();
				});
			}
		}

		// タスク実行開始時におこなうリセット
		protected virtual void Reset()
		{
			this.ignoreThrowInLimit = true; // ドラッグ開始時はスロットの最適化を行わない
			this.layingNum = 0;
			this.inputCount = 0;
		}

		// スロットセットを表示する
		protected IObservable<Unit> ShowSlotSet()
		{
			// Example: inputMax 25 with layingNum 20 gives Min(5, 10) = 5, so slots 0 to 4 open
			// and 5 to 9 are cleared; with layingNum 0 it gives 10.
			var useCount = Math.Min (this.inputMax - this.layingNum, LayMaxPerSlotSet);
			for(int i=0; i<slots.Count; i++)
			{
				var slot = slots[i];
				if(i < useCount)
				{
					slot.Active ();
					slot.SetItem (this.currentItem);
					// Slot i is opening number layingNum + i + 1 overall. Example: free limit 12
					// and layingNum 10 marks slots 2 and up (openings 13 and on).
					slot.SetNeedDiamond( this.freeInputMaxGetter(currentItem) < this.layingNum + i + 1 );
				}
				else
				{
					slot.Deactive ();
					slot.SetItem (null);
					slot.SetNeedDiamond( false );
				}
			}
			// Advanced only after the loop, so every slot above used the starting value.
			this.layingNum += useCount;
			this.slotContainer.DOScale ( Vector3.one, 0.3f );
			// Emits at once; the scale tween is not awaited.
			return Observable.Return(Unit.Default);
		}

		// スロットセットを隠す
		protected IObservable<Unit> HideSlotSet()
		{
			this.slotContainer.DOScale ( Vector3.zero, 0.3f );
			return Observable.Return(Unit.Default);
		}

		// ボックスをタワーに向けて投げる
		protected IObservable<Unit> ThrowSlotIntoBox( out SlotBox box )
		{
			// debug
			Debug.Log("ThrowSlotIntoBox");

			// With no filled slot, no box is made and the out box is null.
			if(this.isAllEmpty)
			{
				box = null;
				return Observable.Return( Unit.Default );
			}

			var result = new Subject<Unit>();

			// Box 作成
			var go = Util.Instantiate("Prefabs/NewUI/Base/SlotBox");
			go.transform.parent = this.transform;
			go.transform.position = this.boxAnchor.position;

			// Box 配置
			box = go.GetComponent<SlotBox>();
			box.Render( this.currentItem );

			// Drop Slot
			var slotSet = slots.Where( r => r.IsThrown );
			// Out parameters can't be captured in lambdas, so a local copy is used.
			var _box = box;
			// Zip waits until every filled slot's fly-in has emitted; then the box scales up, and
			// result emits and completes.
			var dropSlotsObs = Observable.Zip (slotSet.Select( r => r.IntoBox(_box)));
			dropSlotsObs.SelectMany(_=> go.transform.DOScale(Vector3.one,0.2f).AsObservable())
				.Subscribe( _=> result.OnNext(Unit.Default), Debug.LogError, result.OnCompleted );

			// Counted now, when the call is made, not when the animations end.
			inputCount += slotSet.Count();
			
			return result.AsObservable ();
		}

		// 引数を全てキャンセル
		protected virtual void Cancel ()
		{
			// canInput false stops the drag-move and drag-end pipelines from acting.
			this.canInput = false;
			this.AddTask ( () => this.HideSlotSet () );
			this.AddTask ( () => this.tower.Cancel () );
		}

		// 引数を確定させる
		protected void ConfirmExecute() {
			this.canInput = false;

			var box = (SlotBox)null;

			// The out argument assigns the captured box when the first task runs, before the
			// second task reads it, so Lay gets this throw's box, or null.
			this.AddTask( () => this.ThrowSlotIntoBox(out box) );
			this.AddTask( () => this.tower.Lay(box) );

			// Called at once, not queued; the Execute or Cancel tasks it adds run after the throw
			// and lay.
			this.canExecuteGetter( this.currentItem, this.inputCount )
				.Subscribe( canStartCombine => {
					if (canStartCombine)
						this.Execute ();
					else
						this.Cancel ();
				});
		}

		// コンバインの実行を完了させる
		protected virtual void Execute ()
		{
			// Touch stays off across CombineStart, because the next two tasks run only after this
			// one signals; the last task turns it on.
			this.AddTask( () => { 
					UITouchGuard.DisableTouch ();
					return this.HideSlotSet (); 
			} );
			this.AddTask( () => {
					this.onBeforeInto.OnNext(this.destinationAnchor);
					return this.tower.CombineStart (this.destinationAnchor); 
			} );
			this.AddTask( () => {
					// OnExecute is sent only if at least one slot was boxed.
					if(this.inputCount != 0) this.onExecute.OnNext (new Tuple< Master.Item, int >(this.currentItem, this.inputCount));
					UITouchGuard.EnableTouch();
					return Observable.Return(Unit.Default);
			} );
		}

		// 引数をセットしてスロットを初期化する。
		public void Init (int inputMax, Func<Master.Item,int> freeInputMaxGetter, Func<Master.Item,int,IObservable<bool>> canExecuteGetter, Func<bool> canDragStart)
		{
			this.inputMax = inputMax;
			this.freeInputMaxGetter = freeInputMaxGetter;
			this.canExecuteGetter = canExecuteGetter;
			this.canDragStart = canDragStart;
		}

		// ドラッグ処理の初期化
		// 1. 矢線の始点と、終点はアイコンが表示されていない
		// 2. 矢線の位置は動的に変わるのでここで観測を開始する
		public virtual void SetDragDelegaetes(IObservable<Tuple<Vector3,Master.Item>> onDragStart, IObservable<Tuple<Vector3,Master.Item>> onDragMove, IObservable<Tuple<Vector3,Master.Item>> onDragEnd)
		{
			// Calling again drops the previous drag subscriptions; disposables keeps each
			// composite so OnDestroy also releases the current one.
			this.onSetDragDelegatesDisposable.Dispose (); // この関数で登録されたイベントを一端解除
			this.onSetDragDelegatesDisposable = new CompositeDisposable (); // 解除するためにセットしたイベントを元に戻す
			disposables.Add (this.onSetDragDelegatesDisposable);

			// ドラッグ開始時
			onDragStart.Subscribe( (tuple) => {
				// tasks holds only waiting tasks, so a drag can start while the last task still
				// runs; when refused, canInput false mutes the move and end handling.
				if(this.tasks.Count != 0 || !canDragStart()) 
				{
					canInput = false;
				}
				else
				{
					canInput = true;

					// 入力情報の受け取り
					this.currentItem = tuple.Item2;

					// 表示を開始する
					this.Reset ();
					// Reset runs before the set is shown so layingNum starts at zero.
					this.AddTask (() => this.ShowSlotSet ());
					this.onOpen.OnNext (Unit.Default);
				}
			}).AddTo (this.onSetDragDelegatesDisposable);

			// Maps each drag move to the first slot hit by a ray on layer 8 within 10 units, or
			// null. Each subscriber re-runs this raycast. For enter and leave it is zipped with
			// itself skipped by one, pairing each hit with the one before; TakeUntil and Repeat
			// restart that pairing on every drag.
			var currentTargetState = onDragMove
				.Where( _ => this.canInput )
				.Select( (tuple) => {
					var ray = UICamera.mainCamera.ScreenPointToRay( tuple.Item1 );
					var hits = Physics.RaycastAll( ray, 10.0f, 1 << 8 );
					var hitSlots = hits.Select( hit => this.slotGameObjects.IndexOf( hit.collider.gameObject ) ).Select( index => index != -1 ? slots[index] : null );
					if (0 < hitSlots.Count( r => r != null ))
					{
						return hitSlots.FirstOrDefault( r => r != null );
					}
					else
					{
						return (SlotItem)null; // そのだけだとreturn nullはVoidを返しているっぽくてSlotItemとは扱われないので
					}
				} );

			// ドラッグカーソルとスロットの当たり判定による移動
			var anonState = currentTargetState.Zip( currentTargetState.Skip(1), (last,current) => new { last = last, current = current } )
				.TakeUntil( onDragEnd ).Repeat ();

			// ドラッグカーソルがスロットに入った時
			anonState.Where( anon => anon.last == null && anon.current != null ).Select( _ => Unit.Default )
				.Subscribe( onEnter ).AddTo( onSetDragDelegatesDisposable );

			// ドラッグカーソルがスロットから出た時
			anonState.Where( anon => anon.last != null && anon.current == null ).Select( _ => Unit.Default )
				.Subscribe( onLeave ).AddTo( onSetDragDelegatesDisposable );

			// 流し込み通知用
			var onSlotThrowIn = new Subject<Unit>();
			// Fires once for each slot filled, and is disposed along with the other drag
			// subscriptions.
			onSlotThrowIn.AddTo (onSetDragDelegatesDisposable);

			// スロットに当たり判定があり、その当たり判定が前回と異なり、当たり判定のあるスロットが空でかつ（溢れてないか、溢れてても全部溢れてる）場合
			currentTargetState
				.Where( (slot) => slot != null ) // 当たり判定がある
				.DistinctUntilChanged ( new RecipeSlotComparer<SlotItem,SlotItem>( r => r, () => this.ignoreThrowInLimit ) ) // 当たり判定が前回と異なり、
				.Do( _ => this.ignoreThrowInLimit = false )
				// ドラッグカーソルが当たっているスロットにアイテムがセットされている時
				.Where( (slot) => slot.IsSet )
				// 溢れているスロットなら、溢れていないスロットが全て埋まっている時
				.Where( (slot) => 
				   slot.IsOver ? 
				   		this.slots
						.Where( r => r.IsSet )
				   		.Where( r => !r.IsOver )
				   		.All( r => r.IsThrown )
						: true //  溢れていない
				  	)
				// ドラッグカーソルが当たっているスロットに車輪を流し込めて
				.Where( (slot) => slot.ThrowIn() )
				// 車輪を流し込んだことを通知する
				.Subscribe( slot => {
					// Reaching here the slot was hit, differs from the last hit, has an item,
					// satisfies the over rule and was not already filled.
					this.onThrowIn.OnNext (slot);
					onSlotThrowIn.OnNext(Unit.Default);
				} )
				.AddTo( onSetDragDelegatesDisposable );
			
			// Checked after each fill: true once every set slot in this set is filled.
			var full = onSlotThrowIn.Where( recipe => isAllFull );
			// While layingNum is below inputMax, more slots remain; at equality the last set stays
			// open until the drag ends.
			var nonMax = full.Where( _ => this.layingNum != this.inputMax );

			nonMax.Subscribe( _ => {
				// Throw, show and lay run in this order: the new set is shown only after the
				// fly-in animation ends, because that task signals only then.
				SlotBox box = null;
				this.AddTask( () => this.ThrowSlotIntoBox(out box) );
				this.AddTask( () => this.ShowSlotSet () );
				this.AddTask( () => this.tower.Lay (box) );
			}).AddTo( onSetDragDelegatesDisposable );

			// 確認と取り消し
			var onSlot = onDragEnd.Where (_ => this.canInput)
				.Select( (tuple) => {
					// True if the drag ends over any slot's collider.
					var ray = UICamera.mainCamera.ScreenPointToRay( tuple.Item1 );
					var hits = Physics.RaycastAll( ray, 10.0f, 1 << 8 );
					var hitSlots = 
						hits.Select( hit => this.slotGameObjects.IndexOf( hit.collider.gameObject ) )
							.Select( index => index != -1 ? slots[index] : null )
							.Any (recipe => recipe != null);
					return hitSlots;
				});
			// Ending on a slot confirms and ending elsewhere cancels; both require canInput.
			var confirmTrigger = onSlot.Where( onSlot2 => onSlot2 );
			var cancelTrigger = onSlot.Where( onSlot2 => !onSlot2 );

			// Merging a single source behaves like that source alone.
			Observable.Merge(
				confirmTrigger.Select( _ => Unit.Default )
			).Subscribe( _ => this.ConfirmExecute() ).AddTo (onSetDragDelegatesDisposable);

			cancelTrigger.Subscribe( _ => this.Cancel () ).AddTo( onSetDragDelegatesDisposable );
		}

		protected void OnDestroy()
		{
			disposables.Dispose();
		}

		/// <summary>
		/// Equality for DistinctUntilChanged that can be forced to report a change: while isChanged
		/// returns true, Equals is false, so every value passes.
		/// </summary>
		protected class RecipeSlotComparer<T, TKey> : IEqualityComparer<T> {
			Func<bool> isChanged;
		    Func<T, TKey> selector;
		    public RecipeSlotComparer(Func<T, TKey> selector, Func<bool> isChanged) {
		        this.selector = selector;
				this.isChanged = isChanged;
		    }
		
		    public bool Equals(T x, T y) {
				if (isChanged())
					return false;

		        // Otherwise equal when the selected keys are equal; with the identity selector
		        // used above, this means the same SlotItem.
		        return selector(x).Equals(selector(y));
		    }
		
		    public int GetHashCode(T obj) {
		        return selector(obj).GetHashCode();
		    }
		}
	}
}
