/*
 * Drives a networked animal enemy as a state machine. currentMoveSequence holds the per-frame
 * behaviour, and ChangeSequence methods switch it after resetting shared state. AnimalUpdate runs
 * the current sequence each frame, while reactive rules registered in Init watch distances every
 * frame and force transitions, but only while isMine is true. The animal wanders between random
 * navigation points near its pop point and turns in place before walking. When it senses a player
 * by sight or sound, it either attacks or flees according to its AnimalType. Movement is handed to
 * the Enemy component and the path-following actor as an input vector plus a speed, and the attack
 * target is synchronised through its Photon player id.
 */
using Island.Model;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System;
using System.Linq;

namespace Island.Quest
{
    public class Animal : MonoBehaviour {

        protected QuestMapTile currentTile;
        protected MapManager mapManager;
        protected GameObject obj;
        private CustomDetourActor detourActor;
        private QuestMap currentQuestMap;
        private GameObject toTarget;
        private Enemy enemy;
        public AnimalType animalType;
        /// <summary>
        /// Invoked every frame by AnimalUpdate. Checks such as currentMoveSequence ==
        /// MoveSequenceEscape rely on delegate equality, which matches when the same method of this
        /// instance was assigned.
        /// </summary>
        protected CurrentMoveSequence currentMoveSequence;
        protected CurrentMoveSequence reserveMoveSequence;
        private GameObject popPoint;
        /// <summary>
        /// Shared countdown in seconds used by the Idle, AtkIdle, Tackle and EscapeTurn sequences.
        /// resetStatus zeroes it, so each ChangeSequence sets it after that call.
        /// </summary>
        private float waitTime;
        private float nextRot;
        private float targetYaw;
        private Vector3 rot_nextTarget;
        private Vector3 rot_toDirection;
        /// <summary>
        /// Frames spent in the loitering sequence. The stuck check in Init ignores loitering until
        /// this exceeds 30.
        /// </summary>
        private int loitCnt;
        /// <summary>
        /// Set when a gateway is touched while escaping, so the next EscapeTurn lasts 5 seconds
        /// instead of 1.
        /// </summary>
        private bool flgEscReturn;
        /// <summary>
        /// Seconds since updates began, stopped by AnimalUpdate just past 10. CheckPerception uses
        /// it to keep ActionType 1 animals from sensing anything during the first 5 seconds.
        /// </summary>
        private float gameStarting;
        private bool flgAnmSpdSika;
        /// <summary>
        /// Remembers an ongoing attack cycle, so that finishing a rotation returns to AtkIdle
        /// rather than loitering.
        /// </summary>
        private bool onAttackMode;
        /// <summary>
        /// Direction to the player captured at tackle start, normalised, and fed as input for the
        /// whole tackle.
        /// </summary>
        private Vector3 tackle_dir;
        /// <summary>
        /// Fixed offset per animal, each axis in [-2, 2], added to the next path point while
        /// approaching, which shifts where the animal aims.
        /// </summary>
        private Vector3 randPosTarget;
        /// <summary>
        /// Gates every rule registered in Init; set by OnOperatorChange.
        /// </summary>
        private bool isMine;
        private Player attackTargetPlayer;
        protected CompositeDisposable disposableAnimal = new CompositeDisposable();
        /// <summary>
        /// Approach switches to AtkIdle inside this distance and keeps chasing beyond it.
        /// </summary>
        private float attackAreaDistance = 3f;
        /// <summary>
        /// Escape and EscapeTurn end in loitering once the target is farther than this.
        /// </summary>
        private float endAreaDistance = 10f;
        /// <summary>
        /// Degrees added to the mesh yaw per rotate frame; a negative value turns the other way.
        /// </summary>
        private float rotSpeed = 1.2f;

        protected delegate void CurrentMoveSequence();

        public Vector3 Position {
            get { return transform.position; }
        }

        private Player AttackTargetPlayer {
            get {
                if (attackTargetPlayer == null) {
                    return null;
                }
                return attackTargetPlayer;
            }
            set { attackTargetPlayer = value; }
        }

        /// <summary>
        /// Network form of the attack target, where 0 means none. The setter scans all players and
        /// keeps the last one whose id matches; an id matching no player leaves the target
        /// unchanged.
        /// </summary>
        public int TargetPlayerId {
            get {
                if (attackTargetPlayer == null) {
                    return 0;
                }
                return attackTargetPlayer.PhotonPlayer.ID;
            }
            set {
                foreach (Player player in Player.Players.Values) {
                    int id = player.PhotonPlayer.ID;
                    if (id == value) {
                        attackTargetPlayer = player;
                    }
                }
            }
        }

        /// <summary>
        /// Caches the components used by every later call; OnInitialize reads enemy immediately.
        /// </summary>
        private void Awake () {
            mapManager = FindObjectOfType<MapManager>();
            detourActor = GetComponent<CustomDetourActor>();
            enemy = GetComponent<Enemy>();
        }

        /************************************
        animalが生成される際のパラメーターの受け取り
        *************************************/
        public void OnInitialize(GameObject popPoint){
            // Must run before any update. It sets animalType, currentQuestMap and popPoint, which
            // Init and the sequences read, and subscribes to each existing gateway whose key is 1
            // through Count + 1.
            animalType = new AnimalType(enemy.Model.animal_id);
            currentQuestMap = mapManager.GetQuestMap(enemy.CurrentTile);
            this.popPoint = popPoint;
            Dictionary<int, Gateway> gateways = currentQuestMap.Gateways;
            for (int i = 1; i <= gateways.Count + 1; i++) {
                if (gateways.ContainsKey(i)) {
                    gateways[i].OnGatewayEnter += touchGate;
                }
            }
            randPosTarget = new Vector3(UnityEngine.Random.Range(-2f, 2f), 0f, UnityEngine.Random.Range(-2f, 2f));
            // Init comes last because ChangeSequenceIdle reads popPoint and SetNextTargetPoint
            // reads currentQuestMap.
            Init();
		}

        /// <summary>
        /// On ownership change, the owner resets its navigation query and others stop the path
        /// actor. isMine then switches the Init rules on or off.
        /// </summary>
        public void OnOperatorChange(bool isMine) {
            if (isMine) {
                ResetNavMesh();
            } else {
                Stop();
            }
            this.isMine = isMine;
        }

        /// <summary>
        /// Writes the target id; OnReceive reads it back at the same stream position, so the two
        /// must stay paired.
        /// </summary>
        public void OnSend(PhotonStream stream, PhotonMessageInfo info) {
            stream.SendNext(TargetPlayerId);
        }

        public void OnReceive(PhotonStream stream, PhotonMessageInfo info) {
            TargetPlayerId = (int)stream.ReceiveNext();
        }

        /// <summary>
        /// Reacts only when this animal itself enters a gateway while escaping. It turns aside and,
        /// through flgEscReturn, follows a new nav point for 5 seconds before fleeing again.
        /// </summary>
        private void touchGate(int gatewayId, GameObject go) {
            if (go != enemy.gameObject || currentMoveSequence != MoveSequenceEscape) {
                return;
            }
            flgEscReturn = true;
            ChangeSequenceEscapeTurn();
        }

        /// <summary>
        /// Advances the startup timer, then runs the current sequence once.
        /// </summary>
        public void AnimalUpdate() {
            if (gameStarting <= 10f) {
                gameStarting += Time.deltaTime;
            }
            currentMoveSequence();
        }

        /// <summary>
        /// For each leader player on this animal's tile, turns the neck toward the attack target
        /// unless type_id is 3008. With several such players it runs once per player.
        /// </summary>
        public void OtherAnimalUpdate() {
            foreach (Player player in Player.Players.Values) {
                if (player.IsLeaderPlayer.Value && player.CurrentTile == enemy.CurrentTile && AttackTargetPlayer != null && animalType.type_id != 3008) {
                    MoveNeck();
                }
            }
        }

        /// <summary>
        /// Multiplies the speed of animation state "05" by a random factor in [0.5, 2]. Animal
        /// 100201 gets an extra 1.5 only while flgAnmSpdSika is still false.
        /// </summary>
        private void setAttackAnimationSpeed() {
            foreach (AnimationState state in enemy.animalModel.animation) {
                if (state.name == "05") {
                    float rate = UnityEngine.Random.Range(0.5f, 2f);
                    state.speed *= rate;
                    if (enemy.Model.animal_id == 100201 && !flgAnmSpdSika) {
                        state.speed *= 1.5f;
                    }
                    flgAnmSpdSika = true;
                }
            }
        }

        /// <summary>
        /// Sets the radius from the sphere collider, picks a first nav point and enters idle. It
        /// then registers per-frame transition rules, disposed with disposableAnimal, each active
        /// only on the owning client.
        /// </summary>
        protected void Init() {
            SphereCollider sphereCollider = GetComponent<SphereCollider>();
            SetRadius(sphereCollider.radius);
            SetNextTargetPoint();
            ChangeSequenceIdle();

            // Loitering within 1 unit of the nav point: pick another point and pause.
            Observable.EveryUpdate()
                .Where(_ => isMine)
                .Where(_ => currentMoveSequence == MoveSequenceLoitering && Vector3.Distance(Position, toTarget.transform.position) < 1f)
                .Subscribe(_ => {
                    SetNextTargetPoint();
                    ChangeSequenceIdle();
                })
                .AddTo(disposableAnimal);

            // Loitering farther than 5 units from the pop point: head back to it and pause.
            Observable.EveryUpdate()
                .Where(_ => isMine)
                .Where(_ => currentMoveSequence == MoveSequenceLoitering && detourActor.Target != popPoint && Vector3.Distance(Position, popPoint.transform.position) > 5f)
                .Subscribe(_ => {
                    toTarget = popPoint;
                    detourActor.Target = popPoint;
                    ChangeSequenceIdle();
                })
                .AddTo(disposableAnimal);

            // Approaching within attackAreaDistance (3): stop and prepare the attack. A distance
            // of exactly 3 matches neither this rule nor the next.
            Observable.EveryUpdate()
                .Where(_ => isMine)
                .Where(_ => AttackTargetPlayer != null)
                .Where(_ => currentMoveSequence == MoveSequenceApproach && Vector3.Distance(Position, AttackTargetPlayer.Transform.position) < attackAreaDistance)
                .Subscribe(_ => ChangeSequenceAtkIdle())
                .AddTo(disposableAnimal);

            // Approaching beyond 3 units: repoint the path at the player only if it changed, then
            // steer with the scatter offset.
            Observable.EveryUpdate()
                .Where(_ => isMine)
                .Where(_ => AttackTargetPlayer != null)
                .Where(_ => currentMoveSequence == MoveSequenceApproach && Vector3.Distance(Position, AttackTargetPlayer.Transform.position) > attackAreaDistance)
                .Subscribe(_ => {
                    if (toTarget != AttackTargetPlayer.gameObject) {
                        toTarget = AttackTargetPlayer.gameObject;
                        detourActor.Target = AttackTargetPlayer.gameObject;
                    }
                    MoveDetourScatter();
                })
                .AddTo(disposableAnimal);

            // Approaching with no target left: leave attack mode and loiter.
            Observable.EveryUpdate()
                .Where(_ => isMine)
                .Where(_ => currentMoveSequence == MoveSequenceApproach && AttackTargetPlayer == null)
                .Subscribe(_ => {
                    onAttackMode = false;
                    ChangeSequenceLoitering();
                })
                .AddTo(disposableAnimal);

            // Fled more than endAreaDistance (10) from the player: resume loitering.
            Observable.EveryUpdate()
                .Where(_ => isMine)
                .Where(_ => AttackTargetPlayer != null)
                .Where(_ => currentMoveSequence == MoveSequenceEscape && Vector3.Distance(Position, AttackTargetPlayer.Transform.position) > endAreaDistance)
                .Subscribe(_ => ChangeSequenceLoitering())
                .AddTo(disposableAnimal);

            // The same 10-unit end rule applied during EscapeTurn.
            Observable.EveryUpdate()
                .Where(_ => isMine)
                .Where(_ => AttackTargetPlayer != null)
                .Where(_ => currentMoveSequence == MoveSequenceEscapeTurn && Vector3.Distance(Position, AttackTargetPlayer.Transform.position) > endAreaDistance)
                .Subscribe(_ => ChangeSequenceLoitering())
                .AddTo(disposableAnimal);

            // During EscapeTurn, reaching the nav point within 1 unit picks a new one without
            // changing sequence.
            Observable.EveryUpdate()
                .Where(_ => isMine)
                .Where(_ => toTarget != null)
                .Where(_ => currentMoveSequence == MoveSequenceEscapeTurn && Vector3.Distance(Position, toTarget.transform.position) < 1f)
                .Subscribe(_ => SetNextTargetPoint())
                .AddTo(disposableAnimal);

            // 一定時間ほとんど動いていなければ詰まりとみなす
            List<Vector3> initialPositions = new List<Vector3>();
            // Seeds the window with three zero positions so Scan always holds three elements.
            for (int i = 0; i < 3; i++) {
                initialPositions.Add(Vector3.zero);
            }
            // Samples the position every 0.7 seconds and keeps the last three samples. If the
            // oldest lies within 0.1 of both newer ones, about 1.4 seconds passed with almost no
            // movement. For example, (5,0,5), (5,0,5.05) and (5.02,0,5) give distances 0.05 and
            // 0.02, so the handler fires.
            Observable.EveryUpdate()
                .Where(_ => isMine)
                .Buffer(TimeSpan.FromSeconds(0.7f))
                .Select(_ => Position)
                .Scan(initialPositions, (pre, current) => new List<Vector3> { pre[1], pre[2], current })
                .Where(l => Vector3.Distance(l[0], l[1]) < 0.1f && Vector3.Distance(l[0], l[2]) < 0.1f)
                .Subscribe(_ => {
                    // Stuck while loitering for more than 30 frames: choose a new point and turn
                    // toward it. Stuck while escaping: turn aside.
                    if (currentMoveSequence == MoveSequenceLoitering && loitCnt > 30) {
                        SetNextTargetPoint();
                        ChangeSequenceRotate();
                    } else if (currentMoveSequence == MoveSequenceEscape) {
                        ChangeSequenceEscapeTurn();
                    }
                })
                .AddTo(disposableAnimal);
        }

        /// <summary>
        /// Walks at walk speed, keeping any existing toTarget.
        /// </summary>
        private void ChangeSequenceLoitering() {
            resetStatus();
            if (toTarget == null) {
                SetNextTargetPoint();
            }
            SetSpeed(animalType.WalkVelocity);
            loitCnt = 0;
            currentMoveSequence = MoveSequenceLoitering;
        }

        /// <summary>
        /// Counts frames, follows the path and checks the senses, which may switch sequence.
        /// </summary>
        private void MoveSequenceLoitering() {
            loitCnt++;
            if (toTarget == null) {
                SetNextTargetPoint();
            }
            MoveDetourActor();
            CheckPerception();
        }

        /// <summary>
        /// Within 1 unit of the pop point, the pause is skipped and the animal turns at once.
        /// Otherwise it stands still for a random 0.5 to 2 seconds.
        /// </summary>
        private void ChangeSequenceIdle() {
            if (Vector3.Distance(Position, popPoint.transform.position) < 1f) {
                ChangeSequenceRotate();
                return;
            }
            resetStatus();
            SetSpeed(0f);
            currentMoveSequence = MoveSequenceIdle;
            waitTime = UnityEngine.Random.Range(0.5f, 2f);
        }

        /// <summary>
        /// Senses first, which may switch sequence, then turns toward toTarget once the pause ends.
        /// </summary>
        private void MoveSequenceIdle() {
            CheckPerception();
            waitTime -= Time.deltaTime;
            if (waitTime <= 0f) {
                ChangeSequenceRotate();
            }
        }

        /// <summary>
        /// Computes the yaw facing toTarget: the atan2 angle from +x, minus 90 and negated,
        /// normalised to [0, 360). A target due +x gives atan2 0, angle -90 and yaw 90. A target
        /// due -x gives angle 90, and -90 % 360 = -90, so yaw is 270; that is above 180, so
        /// rotSpeed becomes -1.2.
        /// </summary>
        private void ChangeSequenceRotate() {
            resetStatus();
            SetSpeed(0.1f);
            rotSpeed = 1.2f;
            float dx = toTarget.transform.position.x - enemy.Position.x;
            float dz = toTarget.transform.position.z - enemy.Position.z;
            float angle = Mathf.Atan2(dz, dx) * Mathf.Rad2Deg - 90f;
            targetYaw = angle * -1f % 360f;
            if (targetYaw < 0f) {
                targetYaw += 360f;
            }
            if (targetYaw > 180f) {
                rotSpeed *= -1f;
            }
            currentMoveSequence = MoveSequenceRotate;
        }

        /// <summary>
        /// Adds rotSpeed degrees to the mesh yaw each frame. It finishes when the truncated
        /// difference to targetYaw is under 5 degrees, then resumes attack idle or loitering
        /// according to onAttackMode.
        /// </summary>
        private void MoveSequenceRotate() {
            CheckPerception();
            enemy.PreRotated = enemy.meshParent.rotation.eulerAngles.y;
            nextRot = enemy.meshParent.rotation.eulerAngles.y - targetYaw;
            SetRotate(Quaternion.Euler(new Vector3(0f, enemy.PreRotated + rotSpeed, 0f)));
            if (Mathf.Abs((int)nextRot) < 5) {
                if (onAttackMode) {
                    ChangeSequenceAtkIdle();
                } else {
                    ChangeSequenceLoitering();
                }
            }
        }

        /// <summary>
        /// Stands still for 0.5 seconds before attacking. If the target is already beyond 3 units,
        /// it switches straight to approach instead.
        /// </summary>
        private void ChangeSequenceAtkIdle() {
            resetStatus();
            onAttackMode = true;
            SetSpeed(0f);
            waitTime = 0.5f;
            currentMoveSequence = MoveSequenceMoveAtkIdle;
            if (AttackTargetPlayer != null) {
                if ((AttackTargetPlayer.Position - Position).magnitude > attackAreaDistance) {
                    ChangeSequenceMoveApproach();
                    return;
                }
            }
        }

        /// <summary>
        /// After the wait, a missing, dead or exhausted target clears all targeting and returns to
        /// loitering. Otherwise the path is pointed at the player and the attack starts.
        /// </summary>
        private void MoveSequenceMoveAtkIdle() {
            waitTime -= Time.deltaTime;
            if (waitTime > 0f) {
                return;
            }
            if (AttackTargetPlayer == null || AttackTargetPlayer.IsDead.Value || AttackTargetPlayer.Stamina.Value <= 0) {
                onAttackMode = false;
                AttackTargetPlayer = null;
                toTarget = null;
                ChangeSequenceLoitering();
                return;
            }
            toTarget = AttackTargetPlayer.gameObject;
            detourActor.Target = AttackTargetPlayer.gameObject;
            MoveDetourActor();
            ChangeSequenceAttack();
        }

        /// <summary>
        /// Faces the player and runs at RunVelocity times a random factor in [0.61, 1.4]. The Init
        /// rules steer the approach; this sequence only turns the neck.
        /// </summary>
        private void ChangeSequenceMoveApproach() {
            if (AttackTargetPlayer != null) {
                enemy.LookAt(AttackTargetPlayer.Position);
            }
            enemy.neckRotation.ResetRotate();
            float speedRate = UnityEngine.Random.Range(0.61f, 1.4f);
            SetSpeed(animalType.RunVelocity * speedRate);
            currentMoveSequence = MoveSequenceApproach;
        }

        private void MoveSequenceApproach() {
            MoveNeck();
        }

        /// <summary>
        /// Starts the enemy's attack on the target. For AttackType other than 5, an emission of the
        /// attack stream chains into AttackNext. For type 5, the per-frame sequence instead waits
        /// for an impact to start a tackle.
        /// </summary>
        private void ChangeSequenceAttack() {
            resetStatus();
            if (AttackTargetPlayer == null) {
                ChangeSequenceLoitering();
                return;
            }
            IObservable<Unit> attackStream = enemy.AttackCharacter(AttackTargetPlayer, 0);
            if (animalType.AttackType != 5f) {
                attackStream.Subscribe(_ => AttackNext()).AddTo(disposableAnimal);
            }
            currentMoveSequence = MoveSequenceAttackPlayer;
        }

        private void MoveSequenceAttackPlayer() {
            if (animalType.AttackType == 5f && enemy.GetImpact()) {
                ChangeSequenceTackle();
            }
        }

        /// <summary>
        /// Re-checks the senses, then re-enters AtkIdle, looping idle and attack while the target
        /// stays valid.
        /// </summary>
        private void AttackNext() {
            CheckPerception();
            ChangeSequenceAtkIdle();
        }

        /// <summary>
        /// Charges for 2 seconds at run speed along the direction to the player captured now,
        /// playing animation "02".
        /// </summary>
        private void ChangeSequenceTackle() {
            if (AttackTargetPlayer == null) {
                ChangeSequenceLoitering();
                return;
            }
            enemy.Animation.Play("02", true);
            resetStatus();
            toTarget = AttackTargetPlayer.gameObject;
            waitTime = 2f;
            SetSpeed(animalType.RunVelocity);
            tackle_dir = AttackTargetPlayer.Position - transform.position;
            tackle_dir.Normalize();
            enemy.LookAt(AttackTargetPlayer.Position);
            currentMoveSequence = MoveSequenceTackle;
        }

        /// <summary>
        /// When the 2 seconds run out, it restores walk speed and animation "01", disposes the
        /// enemy state and loiters.
        /// </summary>
        private void MoveSequenceTackle() {
            waitTime -= Time.deltaTime;
            if (waitTime < 0f) {
                SetSpeed(animalType.WalkVelocity);
                enemy.Animation.Play("01", true);
                enemy.DisposeState();
                ChangeSequenceLoitering();
                return;
            }
            enemy.Animation.Play("02", true);
            SetNextInput(tackle_dir);
        }

        /// <summary>
        /// Flees at run speed. toTarget holds the player so EscapeDetourActor can move directly
        /// away from it.
        /// </summary>
        private void ChangeSequenceEscape() {
            if (AttackTargetPlayer == null) {
                ChangeSequenceLoitering();
                return;
            }
            resetStatus();
            toTarget = AttackTargetPlayer.gameObject;
            SetSpeed(animalType.RunVelocity);
            currentMoveSequence = MoveSequenceEscape;
        }

        private void MoveSequenceEscape() {
            EscapeDetourActor();
        }

        /// <summary>
        /// Picks a random nav point and follows it for 1 second, or 5 after a gateway, before
        /// fleeing again.
        /// </summary>
        private void ChangeSequenceEscapeTurn() {
            SetNextTargetPoint();
            if (flgEscReturn) {
                waitTime = 5f;
                flgEscReturn = false;
            } else {
                waitTime = 1f;
            }
            currentMoveSequence = MoveSequenceEscapeTurn;
        }

        private void MoveSequenceEscapeTurn() {
            MoveDetourActor();
            waitTime -= Time.deltaTime;
            if (waitTime <= 0f) {
                ChangeSequenceEscape();
            }
        }

        /// <summary>
        /// While this empty sequence is current, AnimalUpdate performs no behaviour; OnApplyDamage
        /// selects it.
        /// </summary>
        private void MoveSequenceDamageOrDie() {
        }

        /// <summary>
        /// Reset run before most sequence changes: clears counters and input, records the current
        /// mesh yaw as PreRotated and straightens the neck.
        /// </summary>
        private void resetStatus() {
            loitCnt = 0;
            waitTime = 0f;
            SetNextInput(Vector3.zero);
            enemy.PreRotated = enemy.meshParent.rotation.eulerAngles.y;
            enemy.neckRotation.ResetRotate();
        }

        /// <summary>
        /// Applies the same yaw formula as ChangeSequenceRotate to aim the neck at the target,
        /// passing the mesh's current yaw alongside.
        /// </summary>
        private void MoveNeck() {
            if (AttackTargetPlayer == null) {
                return;
            }
            float dx = AttackTargetPlayer.Position.x - enemy.Position.x;
            float dz = AttackTargetPlayer.Position.z - enemy.Position.z;
            float angle = Mathf.Atan2(dz, dx) * Mathf.Rad2Deg - 90f;
            enemy.neckRotation.Rotate(angle * -1f, enemy.MeshTransform.rotation.eulerAngles.y);
        }

        /// <summary>
        /// Steers toward the next path position using the unnormalised difference vector; with no
        /// path target, the input is left unchanged.
        /// </summary>
        private void MoveDetourActor() {
            if (detourActor.Target == null) {
                return;
            }
            Vector3 nextPosition = detourActor.GetNextPosition();
            Vector3 direction = nextPosition - enemy.Position;
            SetNextInput(direction);
        }

        private void MoveDetourScatter() {
            if (detourActor.Target == null) {
                return;
            }
            Vector3 nextPosition = detourActor.GetNextPosition();
            Vector3 direction = nextPosition + randPosTarget - enemy.Position;
            SetNextInput(direction);
        }

        /// <summary>
        /// The input points directly away from toTarget, without using the navigation path.
        /// </summary>
        private void EscapeDetourActor() {
            Vector3 targetPosition = toTarget.transform.position;
            Vector3 direction = transform.position - targetPosition;
            SetNextInput(direction);
        }

        /// <summary>
        /// Picks a nav point id uniformly from 1 to pointNum inclusive, since the integer
        /// Random.Range excludes its upper bound. The chosen point becomes both toTarget and the
        /// path target.
        /// </summary>
        private void SetNextTargetPoint() {
            int pointNum = currentQuestMap.GetNavTargetPointNum();
            int pointId = UnityEngine.Random.Range(1, pointNum + 1);
            NavTargetPoint point = currentQuestMap.GetNavTargetPoint(pointId);
            toTarget = point.gameObject;
            detourActor.Target = point.gameObject;
        }

        private void ResetNavMesh() {
            detourActor.ResetNavMeshQuery();
        }

        private void Stop() {
            detourActor.Stop();
        }

        /// <summary>
        /// Returns whether a player was sensed: SenseType 1 uses sight, 2 hearing, and 4 sight then
        /// hearing; any other type senses nothing. A hit calls DiscoveryPlayer, which may change
        /// sequence.
        /// </summary>
        private bool CheckPerception() {
            if (gameStarting < 5f && animalType.ActionType == 1f) {
                return false;
            }
            bool found = false;
            if (animalType.SenseType == 1f) {
                found = CheckPerceptionVision();
            } else if (animalType.SenseType == 2f) {
                found = CheckPerceptionHearing();
            } else if (animalType.SenseType == 4f) {
                found = CheckPerceptionVision();
                if (!found) {
                    found = CheckPerceptionHearing();
                }
            }
            return found;
        }

        /// <summary>
        /// Considers players with stamina above 0 on the same tile and within SenseRadius, whose
        /// direction lies within SenseAngle of the mesh forward. Vector3.Angle ranges from 0 to
        /// 180, so a SenseAngle of 60 means a 120-degree cone. Stops at the first match.
        /// </summary>
        private bool CheckPerceptionVision() {
            foreach (Player player in Player.Players.Values.Where(p => 0 < p.Stamina.Value)) {
                if (player.CurrentTile == enemy.CurrentTile) {
                    Vector3 toPlayer = player.Position - Position;
                    if (toPlayer.magnitude < animalType.SenseRadius) {
                        Vector3 forward = enemy.MeshTransform.TransformDirection(Vector3.forward);
                        Vector3 direction = player.Position - Position;
                        float angle = Vector3.Angle(forward, direction);
                        float senseAngle = animalType.SenseAngle;
                        if (angle <= senseAngle) {
                            if (player.Stamina.Value != 0) {
                                DiscoveryPlayer(player);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same filter as vision, but instead of a cone the player must be playing one of
        /// three named animations.
        /// </summary>
        private bool CheckPerceptionHearing() {
            foreach (Player player in Player.Players.Values.Where(p => 0 < p.Stamina.Value)) {
                if (player.CurrentTile == enemy.CurrentTile) {
                    Vector3 toPlayer = player.Position - Position;
                    if (toPlayer.magnitude < animalType.SenseRadius) {
                        if (player.Animation.PlayingName == "Run" || player.Animation.PlayingName == "200831_HarvestSpear" || player.Animation.PlayingName == "200631_HarvestTree") {
                            if (player.Stamina.Value != 0) {
                                DiscoveryPlayer(player);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Makes p the attack target. ActionType 1 attacks, 2 flees, and any other type only
        /// records the target.
        /// </summary>
        private void DiscoveryPlayer(Player p) {
            Debug.Log("!?");
            AttackTargetPlayer = p;
            if (animalType.ActionType == 1f) {
                ChangeSequenceAtkIdle();
            } else if (animalType.ActionType == 2f) {
                ChangeSequenceEscape();
            }
        }

        private void SetNextInput(Vector3 vector) {
            enemy.NextInput = vector;
        }

        /// <summary>
        /// Keeps the path actor and the Enemy component at the same speed; SetRadius below does the
        /// same for the radius.
        /// </summary>
        private void SetSpeed(float speed) {
            detourActor.Speed = speed;
            enemy.Speed = speed;
        }

        private void SetRadius(float radius) {
            detourActor.Radius = radius;
            enemy.Radius = radius;
        }

        private void SetRotate(Quaternion quaternion) {
            enemy.RotateImmediate(quaternion);
        }

        /// <summary>
        /// Disposes all Init and attack subscriptions and removes the gateway handlers over the
        /// same key range OnInitialize used. The null check covers an animal destroyed before
        /// initialisation.
        /// </summary>
        private void OnDestroy() {
            disposableAnimal.Dispose();
            if (currentQuestMap != null) {
                Dictionary<int, Gateway> gateways = currentQuestMap.Gateways;
                for (int i = 1; i <= gateways.Count + 1; i++) {
                    if (gateways.ContainsKey(i)) {
                        gateways[i].OnGatewayEnter -= touchGate;
                    }
                }
            }
        }

        /// <summary>
        /// Parks the state machine in the empty damage sequence, saving the previous one in
        /// reserveMoveSequence. When the damage stream emits, the attacker is discovered, which for
        /// ActionType 1 or 2 starts an attack or an escape.
        /// </summary>
        public void OnApplyDamage(IObservable<Unit> applyDamageStream, Player attacker) {
            reserveMoveSequence = currentMoveSequence;
            currentMoveSequence = MoveSequenceDamageOrDie;
            applyDamageStream.Subscribe(_ => DiscoveryPlayer(attacker));
        }
    }
}
