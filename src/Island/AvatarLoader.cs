/*
 * Builds an avatar GameObject from an equipped-item model and a looks model, then keeps it in step
 * with their changes. Init picks a strategy by ComponentType, instantiates the base mesh,
 * subscribes to the models' change streams and queues a full ApplyModel pass. Each later change
 * queues a coroutine from the strategy into tasks. WatchTask runs on a singleton runner, takes
 * tasks one at a time in FIFO order, waits for each, and fires Changed after each. IsLoaded
 * reports once init turns true, which ApplyModel sets when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Island.Master;
using UniRx;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Island
{
	public class AvatarLoader : MonoBehaviour
	{
		public enum ComponentType
		{
			Default,
			CharaMake,
		}
		protected ReactiveProperty<bool> init = new ReactiveProperty<bool>(false);
		/// <summary>
		/// Only true values pass, delayed by two frames; because init is a ReactiveProperty, a
		/// subscriber arriving after loading still receives the current true.
		/// </summary>
		public IObservable<bool> IsLoaded { get { return init.Where(r => r).DelayFrame(2); } }

		protected Subject<Unit> changed = new Subject<Unit>();
		public IObservable<Unit> Changed { get { return changed.AsObservable(); } }

		protected GameObject avatar;
		public GameObject Avatar { get { return avatar; } }

		protected IAvatarLoaderStrategy strategy;

		protected Model.EquippedAvatar avatarModel;
		public Model.EquippedAvatar AvatarModel { get { return avatarModel; } }
		protected Model.EquippedLooks looksModel;
		public Model.EquippedLooks LooksModel	{ get { return looksModel; } }

		protected List<IEnumerator> tasks = new List<IEnumerator>();
		protected CompositeDisposable disposables = new CompositeDisposable();
		protected CompositeDisposable onSetModelDisposables;
		protected bool destroyed;

		protected virtual void Awake()
		{
			init.AddTo(disposables);
			changed.AddTo(disposables);
		}

		protected void Start()
		{
			// The watch loop runs on the singleton runner rather than on this component, so it
			// ends through the destroyed flag instead of with this object.
			SingletonMonobehaviour.Instance.StartCoroutine(WatchTask());
		}

		protected IEnumerator WatchTask()
		{
			while (true)
			{
				if (tasks.Count == 0)
				{
					yield return null;
				}
				else
				{
					var old = tasks.First();
					tasks.Remove(old);
					var done = false;
					// RunTask flips done when the task coroutine ends; the wait below also stops
					// if this object is deactivated or destroyed, so Changed can fire for a task
					// that did not finish.
					var running = StartCoroutine(RunTask(old, () => done = true));
					while (running != null && !done && !destroyed && gameObject.activeInHierarchy) yield return null;
					// After destruction, leave before raising Changed on the disposed subject.
					if (destroyed) break;
					changed.OnNext(Unit.Default);
				}

				if (destroyed) break;
			}
		}

		private IEnumerator RunTask(IEnumerator task, Action onDone)
		{
			yield return StartCoroutine(task);
			onDone();
		}

		//くっつけるモデルが変わったら変更して下さい
		public virtual void Init(Model.EquippedAvatar avatarModel, Model.EquippedLooks looksModel, ComponentType type)
		{
			init.Value = false;
			// Drops the subscriptions to the previous models, so calling Init again stops reacting
			// to the old models.
			if (onSetModelDisposables != null) onSetModelDisposables.Dispose();
			onSetModelDisposables = new CompositeDisposable();
			onSetModelDisposables.AddTo(disposables);
			this.avatarModel = avatarModel;
			this.looksModel = looksModel;

			this.looksModel.Changes.Subscribe(info => OnChangeLooks(info.type, info.looks_id)).AddTo(onSetModelDisposables);
			this.looksModel.ColorChanges.Subscribe(info => OnChangeLooksColor(info.type, info.color_id)).AddTo(onSetModelDisposables);
			this.avatarModel.Changes.Subscribe(info => OnChangeAvatar(info.type, info.equipped.FirstOrDefault())).AddTo(onSetModelDisposables);
			// Any avatar change also queues a full ApplyModel pass behind the per-part task queued
			// by the Changes subscription.
			this.avatarModel.AllChanges.Subscribe(_ => tasks.Add(ApplyModel())).AddTo(onSetModelDisposables);

			// Only the two enum values are handled; any other value keeps whatever strategy was
			// set before.
			switch (type)
			{
				case ComponentType.Default:
					strategy = new AvatarLoaderCombineStrategy();
					break;
				case ComponentType.CharaMake:
					strategy = new AvatarLoaderMakeStrategy();
					break;
			}

			strategy.Init(this);

			// On re-Init the old avatar is destroyed before the strategy instantiates a fresh base
			// model.
			if (avatar != null) Destroy(avatar);
			var gameObject = strategy.InstantiateBaseModel();
			gameObject.name = "Mesh";
			avatar = gameObject;
			tasks.Add(ApplyModel());
		}

		public virtual void Init(Model.EquippedAvatar avatarModel, Model.EquippedLooks looksModel)
		{
			Init(avatarModel, looksModel, ComponentType.Default);
		}

		protected IEnumerator ApplyModel()
		{
			string hat = null, face = null, tops = null, bottoms = null, shoes = null, accessory = null;

			try
			{
				// A full-face item takes the hat slot and the face slot falls back to the naked
				// face.
				if (avatarModel.FullFace != 0)
				{
					hat = ConvertToAvatarId(avatarModel.FullFace);
					face = ConvertToAvatarId(GetNakedAvatarId(AvatarType.Face));
				}
				else
				{
					hat = ConvertToAvatarId(avatarModel.Hat != 0 ? avatarModel.Hat : GetNakedAvatarId(AvatarType.Hat));
					face = ConvertToAvatarId(avatarModel.Face != 0 ? avatarModel.Face : GetNakedAvatarId(AvatarType.Face));
				}

				// A one-piece takes the tops slot and the bottoms slot falls back to the naked
				// bottoms.
				if (avatarModel.OnePiece != 0)
				{
					tops = ConvertToAvatarId(avatarModel.OnePiece);
					bottoms = ConvertToAvatarId(GetNakedAvatarId(AvatarType.Bottoms));
				}
				else
				{
					tops = ConvertToAvatarId(avatarModel.Tops != 0 ? avatarModel.Tops : GetNakedAvatarId(AvatarType.Tops));
					bottoms = ConvertToAvatarId(avatarModel.Bottoms != 0 ? avatarModel.Bottoms : GetNakedAvatarId(AvatarType.Bottoms));
				}

				shoes = ConvertToAvatarId(avatarModel.Shoes != 0 ? avatarModel.Shoes : GetNakedAvatarId(AvatarType.Shoes));
				accessory = ConvertToAvatarId(avatarModel.Accessory != 0 ? avatarModel.Accessory : GetNakedAvatarId(AvatarType.Accessory));
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				// On a conversion failure init is still set true, so IsLoaded waiters are released
				// even though nothing was applied.
				init.Value = true;
				yield break;
			}

			yield return StartCoroutine(strategy.ApplyModel(face, hat, tops, bottoms, shoes, accessory));

			init.Value = true;
		}

		protected void OnChangeLooks(LooksType type, int new_looks_id)
		{
			tasks.Add(strategy.ApplyLooksParts(type, new_looks_id));
		}

		protected void OnChangeLooksColor(LooksType type, int new_color_id)
		{
			tasks.Add(strategy.ApplyLooksColor(type, new_color_id));
		}

		protected void OnChangeAvatar(AvatarType type, int item_id)
		{
			tasks.Add(strategy.ApplyAvatarParts(type, item_id));
		}

		/// <summary>
		/// アイテムに対応したアバタースクリプタブルIDにコンバートする
		/// </summary>
		public string ConvertToAvatarId(int item_id)
		{
			//9桁の場合はアバターIDを直接指定されているためそのまま返す
			var str = item_id.ToString();
			// Example: 123456789 has nine digits and is returned unchanged; a shorter id is looked
			// up in Item, and an avatar_id of 1234 becomes "000001234".
			return str.Length == 9 ? str : string.Format("{0:000000000}", Item.Get(item_id).avatar_id);
		}

		/// <summary>
		/// 外見パーツIDをコンバートする
		/// </summary>
		public string ConvertToLooksId(int looks_id)
		{
			// Pads to seven digits, so 12 becomes "0000012".
			return string.Format("{0:0000000}", looks_id);
		}
		/// <summary>
		/// ヌードアバターIDを取得する
		/// </summary>
		/// <returns>The naked avatar identifier.</returns>
		/// <param name="type">Type.</param>
		public int GetNakedAvatarId(AvatarType type)
		{
			switch (type)
			{
				case AvatarType.Hat:
				case AvatarType.Face:
				case AvatarType.Shoes:
				case AvatarType.Accessory:
					// 30xx000000
					return int.Parse(string.Format("30{0}000000", (int)type));
				case AvatarType.Tops:
				case AvatarType.Bottoms:
					// 第1桁は性別に変更
					// x0xx000000
					return int.Parse(string.Format("{0}0{1}000000", looksModel.sex, (int)type));
				default:
					// FullFace, OnePiece and any other type get 0.
					return 0;
			}
		}

		protected virtual void OnDestroy()
		{
			// Setting destroyed ends WatchTask on the other object; tasks and the subjects and
			// subscriptions are released here.
			destroyed = true;
			tasks.Clear();
			disposables.Dispose();
		}
	}
}
