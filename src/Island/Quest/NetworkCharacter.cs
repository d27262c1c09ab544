/*
 * Drives a networked character on both the owning client and remote clients. On the owner it runs
 * a state machine each update. On other clients it eases the character toward the last received
 * position and mesh rotation. State requests from SetState or Stop wait in scheduledState and are
 * applied on the next owner update, where CanInterrupt decides whether they replace the current
 * state or are dropped. Send and Receive extend the base stream with ping, mesh rotation, tile X
 * and Y, and the playing animation name, in that order. Show and Hide toggle the mesh and
 * controller by whether the character is on the local player's tile.
 */
using UnityEngine;
using Island;
using Island.Quest.State;

namespace Island.Quest
{
	public abstract class NetworkCharacter : NetworkObject
	{
		public Transform meshParent { get; private set; }
		protected Island.Quest.State.State state;

		protected Island.Quest.State.State _scheduledState;
		/// <summary>
		/// Assigning null clears the slot without disposing anything. A new request replaces a
		/// pending one only if it can interrupt it; the pending one is then interrupted and
		/// disposed. Otherwise the new request gets OnInterruptFailed and is disposed itself. So at
		/// most one request waits, and every rejected state is disposed.
		/// </summary>
		protected Island.Quest.State.State scheduledState
		{
			get
			{
				return _scheduledState;
			}
			set
			{
				if (value == null)
				{
					_scheduledState = value;
				}
				else if (_scheduledState == null)
				{
					_scheduledState = value;
				}
				else if (value.CanInterrupt(_scheduledState))
				{
					_scheduledState.OnInterrupted();
					_scheduledState.Dispose();
					_scheduledState = value;
				}
				else
				{
					value.OnInterruptFailed(_scheduledState);
					value.Dispose();
				}
			}
		}

		protected GameObject meshParentGameObject;

		/// <summary>
		/// The vertical part is dropped: assigning (1, 5, 2) stores (1, 0, 2).
		/// </summary>
		public Vector3 NextInput { get { return nextInput; } set { nextInput = new Vector3(value.x, 0, value.z); } }
		Vector3 nextInput = Vector3.zero;

		/// <summary>
		/// 前回向いた角度
		/// </summary>
		public float PreRotated { get; set; }

		public RemoteControllManager RemoteControllManager { get; protected set; }

		public CharacterController Controller { get; protected set; }

		protected Animation characterAnimation;
		/// <summary>
		/// Searched for among the children on first access and cached; while none is found, every
		/// access searches again.
		/// </summary>
		public Animation Animation
		{
			get
			{
				if (characterAnimation == null)
				{
					characterAnimation = myGameObject.GetComponentInChildren<Animation>();
				}
				return characterAnimation;
			}
		}

		protected string receivedAnimationName;

		public Vector3 Position
		{
			get
			{
				return myTransform.position;
			}
		}

		public Quaternion Rotation
		{
			get
			{
				// Facing is read from the mesh parent, not the root transform, because turning is
				// applied to the mesh parent.
				return meshParent.rotation;
			}
		}

		public Transform MeshTransform
		{
			get { return meshParent; }
		}

		public Transform SkillParent { get; protected set; }

		protected Quaternion receivedMeshRotation;
		protected Quaternion startMeshRotation;

		protected float syncProgress;

		protected abstract State.State BaseState { get; }

		protected MapManager mapManager;

		/// <summary>
		/// Requires a child named MeshParent with a SkillParent under it; without MeshParent,
		/// reading its gameObject throws. The state starts as BaseState.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			mapManager = FindObjectOfType<MapManager>();
			meshParent = myTransform.Find("MeshParent");
			SkillParent = myTransform.Find("MeshParent/SkillParent");
			meshParentGameObject = meshParent.gameObject;
			Controller = GetComponent<CharacterController>();
			state = BaseState;
			this.RemoteControllManager = new RemoteControllManager(this);
		}


		/// <summary>
		/// Show()実行状態であるかどうか
		/// Show()は一回しか実行できない
		/// </summary>
		protected bool isShow = true;

		/// <summary>
		/// On the owner this is its own latency in milliseconds, refreshed each owner update and
		/// sent out. On remote copies it holds the value last received.
		/// </summary>
		protected int ping;

		/// <summary>
		/// Whether the previous remote update was on the local player's tile, so the first frame
		/// after entering that tile snaps instead of interpolating.
		/// </summary>
		protected bool previousIsSameTile;

		/// <summary>
		/// While remote control is in use, the state machine is paused. Otherwise a pending request
		/// is handled first and takes priority over GetNextState. OnFirstUpdate fires only when the
		/// state object actually changed. Afterwards the received pose fields are copied from the
		/// live transform.
		/// </summary>
		protected override void OnMineUpdate()
		{
			base.OnMineUpdate();
			ping = PhotonNetwork.GetPing();
			if (this.RemoteControllManager.InUse)
			{
			}
			else
			{
				var previousState = state;

				if (scheduledState != null)
				{
					if (state == null)
					{
						//現状のステートがNULLの時は、受け取ったステートをそのままぶっこむ
						state = scheduledState;
						state.OnInterruptSucceeded(previousState);
					}
					else if (scheduledState.CanInterrupt(state))
					{
						//現状のステートが割り込みを可能とし、受け取ったステートから割り込まれたとき
						state.OnInterrupted();
						state.Dispose();
						state = scheduledState;
						state.OnInterruptSucceeded(previousState);
					}
					else
					{
						//受け取ったステートが割り込みを失敗した時
						scheduledState.OnInterruptFailed(previousState);
						scheduledState.Dispose();
					}
					// Clearing through the setter takes its null branch, so the request, now
					// either the current state or already disposed, is not disposed again.
					scheduledState = null;
				}
				else
				{
					// With no request, the state picks its successor, and a null successor falls
					// back to BaseState. The old state is disposed only if it was really replaced.
					state = state.GetNextState() ?? BaseState;
					if (previousState != null && state != previousState)
					{
						previousState.Dispose();
					}
				}

				if (state != previousState)
				{
					state.OnFirstUpdate();
				}

				state.OnMineUpdate();
			}
			receivedPosition = myTransform.position;
			receivedMeshRotation = meshParent.rotation;
		}

		/// <summary>
		/// 自分のキャラクターではないときのキャラクターの更新
		/// </summary>
		protected override void OnOtherUpdate()
		{
			if (RemoteControllManager.InUse)
			{
				//リモートコントロールが使われている場合、同じタイルかどうかで表示を切り替える
				if (isSameTile)
				{
					Show();
				}
				else
				{
					Hide();
				}
			}
			else
			{
				//リモートコントロールが使われていない場合、なめらかに動く
				var currentIsSameTile = isSameTile;

				if (currentIsSameTile)
				{
					Show();

					// On entering the tile, snap to the received pose and restart the
					// interpolation there, so the character does not slide in from where it was
					// while hidden.
					if (!previousIsSameTile)
					{
						//スタートポジションをレシーブポジションに変更
						startPosition = receivedPosition;
						startMeshRotation = receivedMeshRotation;
						myTransform.position = receivedPosition;
						meshParent.rotation = receivedMeshRotation;
					}
					else
					{
						// syncProgress is reset to zero by Receive and grows 3 per second, so a
						// full move takes about a third of a second. Half of each side's ping, in
						// seconds, is scaled by 3 and added ahead. With a local ping of 100 ms and
						// a sent ping of 60 ms, otherPing is 0.08 and progress starts 0.24 ahead,
						// capped at 1.
						syncProgress += 3f * Time.deltaTime;

						var currentPing = PhotonNetwork.GetPing();
						var otherPing = (currentPing / 2.0f + ping / 2.0f) / 1000.0f;

						var progress = Mathf.Min(syncProgress + 3.0f * otherPing, 1);

						//同じ場所ではないのならLerpで移動をしていく
						if (myTransform.position != receivedPosition)
						{
							myTransform.position = Vector3.Lerp(startPosition, receivedPosition, progress);
						}

						if (meshParent.rotation != receivedMeshRotation)
						{
							var tempRotation = Quaternion.Lerp(startMeshRotation, receivedMeshRotation, progress);
							//回転情報が欠如している場合には何もしない
							if (!float.IsNaN(tempRotation.x))
							{
								meshParent.rotation = tempRotation;
							}
						}
					}

					if (this.Animation != null)
					{
						this.Animation.Play(receivedAnimationName, false);
					}
				}
				else
				{
					// While on another tile, the character stays hidden but follows the received
					// pose exactly, so it appears in the right place when shown.
					Hide();
					//Lerpで動かさない
					myTransform.position = receivedPosition;
					meshParent.rotation = receivedMeshRotation;
				}

				previousIsSameTile = currentIsSameTile;
			}
		}

		/// <summary>
		/// 自分のデータを送る
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="info"></param>
		protected override void Send(PhotonStream stream, PhotonMessageInfo info)
		{
			// Writes nothing, not even the base position and rotation, while the tile is unknown.
			if (CurrentTile == null) return;
			base.Send(stream, info);
			stream.SendNext(ping);
			stream.SendNext(meshParent.rotation);
			stream.SendNext(CurrentTile.X);
			stream.SendNext(CurrentTile.Y);
			// An empty name is sent when nothing is playing.
			stream.SendNext(Animation != null && Animation.IsPlaying ? Animation.PlayingName : string.Empty);
		}

		/// <summary>
		/// 相手のデータを受け取る
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="info"></param>
		protected override void Receive(PhotonStream stream, PhotonMessageInfo info)
		{
			//同期の進行度を最初にリセット
			syncProgress = 0;
			// Reads must match Send's write order: base position and rotation, then ping, mesh
			// rotation, tile X, tile Y, animation name. startMeshRotation takes the current mesh
			// rotation so the remote update interpolates from where the mesh is now.
			base.Receive(stream, info);
			ping = (int)stream.ReceiveNext();
			startMeshRotation = meshParent.rotation;
			receivedMeshRotation = (Quaternion)stream.ReceiveNext();
			//受け取ったキャラクターのタイル
			var x = (int)stream.ReceiveNext();
			var y = (int)stream.ReceiveNext();

			// X and Y are always read so the stream stays aligned, but they only set the tile once
			// the map is ready.
			if(mapManager.Ready.Value)
			    CurrentTile = mapManager.GetTile(x, y);

			receivedAnimationName = (string)stream.ReceiveNext();
		}

		/// <summary>
		/// isShow starts true, so Show does nothing until a Hide has run. Both methods touch the
		/// mesh and controller only when visibility actually changes.
		/// </summary>
		protected virtual void Show()
		{
			//タイルの準備が出来ていなければなにもしない
			if(!mapManager.Ready.Value)
			{
				return;
			}
			if (!isShow)
			{
				meshParentGameObject.SetActive(true);
				Controller.enabled = true;
				isShow = true;
			}
		}

		protected virtual void Hide()
		{
			//タイルの準備が出来ていなければなにもしない
			if (!mapManager.Ready.Value)
			{
				return;
			}
			if (isShow)
			{
				meshParentGameObject.SetActive(false);
				Controller.enabled = false;
				isShow = false;
			}
		}

		public virtual void Stop()
		{
			// Goes through the request slot, so BaseState takes over on the next owner update only
			// if it can interrupt the current state.
			scheduledState = BaseState;
		}

		public virtual void MoveToImmediate(Vector3 position)
		{
			myTransform.position = position;
		}

		public virtual void RotateImmediate(Quaternion rotation)
		{
			meshParent.rotation = rotation;
		}

		public virtual void TransformRotateImmediate(Quaternion rotation)
		{
			myTransform.rotation = rotation;
		}

		public virtual void LookAt(Vector3 worldPoint)
		{
			// The target is moved to the character's own height so the mesh only turns about the
			// vertical axis.
			meshParent.LookAt(new Vector3(worldPoint.x, myTransform.position.y, worldPoint.z));
		}

		public virtual void CancelLookAtContinuously()
		{
			Stop();
		}

		public void SetState(State.State state)
		{
			scheduledState = state;
		}

		/// <summary>
		/// Both the running state and any pending request are disposed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (state != null)
				state.Dispose();
			if (scheduledState != null)
				scheduledState.Dispose();
		}
	}
}
