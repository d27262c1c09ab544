/*
 * Registers every quest object in a static list on Awake and removes it in OnDestroy, so one
 * driver can run all ManagedUpdate and ManagedLateUpdate calls through InvokeUpdate and
 * InvokeLateUpdate. Also keeps a single static TargetObject. Targeting an object untargets the
 * previous one, locks the lock-on circle and tracking camera onto it, and pushes a back-button
 * operation that untargets it. Start finds or creates a TargetPoint child.
 */
using UnityEngine;
using UniRx;
using System.Collections.Generic;
using System;
using Island.UI.Quest;

namespace Island.Quest
{
    /// <summary>
    /// クエスト内で扱われるオブジェクトベースのクラス
    /// </summary>
    public abstract class ObjectBase : MonoBehaviour, IObjectBase
    {
        /// <summary>
        /// すべてのオブジェクトを格納したリストです
        /// リスト内のupdateを呼び出す事でインスタンス以下のupdateを呼んだ事と同義になります
        /// </summary>
        static List<ObjectBase> Objects = new List<ObjectBase>();
        /// <summary>
        /// リスト内のupdateを呼び出します
        /// </summary>
        public static void InvokeUpdate()
        {
            // Loops over a copy, so objects added or removed during an update do not disturb the
            // loop. Destroyed Unity objects compare equal to null and are skipped.
            foreach (var o in Objects.ToArray())
            {
                if (o == null) continue;
                o.ManagedUpdate();
            }
        }

        /// <summary>
        /// リスト内のLateupdateを呼び出します
        /// </summary>
        public static void InvokeLateUpdate()
        {
            foreach (var o in Objects)
            {
                o.ManagedLateUpdate();
            }
        }

        protected bool autoSetTargetPoint = true;

        protected GameObject myGameObject;

        protected Transform myTransform;

        protected CompositeDisposable baseDisposables = new CompositeDisposable();

        /// <summary>
        /// Shared by all objects, so at most one object is the target at a time.
        /// </summary>
        public static ObjectBase TargetObject { get; protected set; }

        public TargetPoint TargetPoint { get; protected set; }

        public Transform Transform { get { return myTransform; } }

        public bool IsTarget { get { return TargetObject == this; } }

        /// <summary>
        /// 現在のオブジェクトのタイル
        /// </summary>
        public abstract QuestMapTile CurrentTile { get; set; }


        protected bool isQuitting = false;

        protected IDisposable onUntargetDisposable;

        protected virtual void Awake()
        {
            Objects.Add(this);
            myGameObject = gameObject;
            myTransform = transform;
        }

        /// <summary>
        /// A TargetPoint child is created at the local origin only when none is found and
        /// autoSetTargetPoint is true.
        /// </summary>
        protected virtual void Start()
        {
            if (this.TargetPoint == null)
            {
                SearchTargetPoint();
            }
            if (this.TargetPoint == null && autoSetTargetPoint)
            {
                GameObject targetPoint = new GameObject();
                targetPoint.transform.parent = this.myTransform;
                targetPoint.transform.localPosition = Vector3.zero;
                this.TargetPoint = targetPoint.AddComponent<TargetPoint>();
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public virtual void ManagedUpdate() { }
        public virtual void ManagedLateUpdate() { }

        /// <summary>
        /// ターゲットする
        /// </summary>
        /// <returns></returns>
        public virtual bool Target()
        {
            // Targeting the current target again clears it and returns false. Targeting another
            // object moves the target to this one and returns true.
            if (TargetObject != null)
            {
                var isSelf = TargetObject == this;
                TargetObject.Untarget();
                if (isSelf)
                {
                    //タッチしたものが、ターゲットをはずす用のオブジェクトだった場合
                    return false;
                }
            }
            TargetObject = this;
            LockOnCircle.Instance.LockOn(this);
            TrackingCamera.Instance.LockOn(this);

            // The back-button operation untargets this object and returns an observable of true.
            // It sits in baseDisposables so it is released if the object is destroyed.
            onUntargetDisposable = BackButton.Instance.PushOperation(() =>
            {
                Untarget();
                return Observable.Return(true);
            });

            onUntargetDisposable.AddTo(baseDisposables);

            return true;
        }

        /// <summary>
        /// ターゲットを解除する
        /// </summary>
        public virtual void Untarget()
        {
            // Does nothing unless this object is the current target.
            if (TargetObject == this)
            {
                TargetObject = null;
                LockOnCircle.Instance.LockOff();
                TrackingCamera.Instance.LockOff();
                FanMenu.Instance.Hide();
                if (onUntargetDisposable != null)
                {
                    baseDisposables.Remove(onUntargetDisposable);
                    onUntargetDisposable.Dispose();
                }
            }
        }

        /// <summary>
        /// ターゲットポイントを検索して取得します
        /// </summary>
        protected virtual void SearchTargetPoint()
        {
            this.TargetPoint = myGameObject.GetComponentInChildren<TargetPoint>();
        }

        protected virtual void OnApplicationQuit()
        {
            isQuitting = true;
        }

        protected virtual void OnDestroy()
        {
            //アプリ終了時の破棄ではターゲット解除をしない
            if (!isQuitting)
            {
                if (TargetObject == this)
                {
                    Untarget();
                }
            }

            // The object leaves the update list last, after its target and subscriptions are
            // released.
            baseDisposables.Dispose();

            Objects.Remove(this);
        }
    }
}
