/*
 * A networked enemy animal that is controlled by the leader player standing on its tile. The other
 * clients mirror it and send damage to that owner through an RPC. Setup in Awake waits until both
 * the composition and the map manager are ready. It then registers with EnemyPositionHolder, loads
 * the model, places the enemy and hooks up death handling. Each frame the enemy is shown only on
 * the local player's tile. The owner runs the Animal logic and applies scheduled states, while the
 * other clients reset their state and follow the received data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using UniRx;
using LitJson;

namespace Island.Quest
{
  public class Enemy : NetworkCharacter, IGatherObject
  {

    /// <summary>
    /// Every Enemy adds itself in Awake and removes itself in OnDestroy.
    /// </summary>
    public static List<Enemy> Enemies = new List<Enemy>();


    public override QuestMapTile CurrentTile { get; set; }

    protected override State.State BaseState
    {
      get
      {
        return new State.Enemy.StateIdle(this);
      }
    }

    public NeckRotation neckRotation;

    protected GatherObjectComposition composition;
    protected PhotonSynchronizer photonSynchronizer;

    protected EnemyPositionHolder holder;

    public GameObject animalModel;

    protected override bool isMine
    {
      get
      {
        // This client controls the enemy only when the local player is the leader and is on the
        // same tile.
        return Player.LocalPlayer != null && Player.LocalPlayer.IsLeaderPlayer.Value == true && isSameTile;
      }
    }

    protected override PhotonPlayer owner
    {
      get
      {
        // SingleOrDefault throws if more than one leader player is on this tile. Null is returned
        // when none is.
        Player owner = Player.Players.Values.SingleOrDefault(p => p.IsLeaderPlayer.Value == true && p.CurrentTile == this.CurrentTile);
        return owner != null ? owner.PhotonPlayer : null;
      }
    }

    private float _speed = 6f;
    public float Speed { get { return _speed; } set { _speed = value; } }

    private float _radius = 1f;
    public float Radius 
    { 
      get 
      { 
        return _radius; 
      } 
      set 
      {
        // Keeps the CharacterController's bottom at the object's origin. For example, a radius of
        // 1 gives a center of (0,1,0).
        _radius = value;
        Controller.radius = this._radius;
        Controller.center = new Vector3(0,_radius,0);
      }
    }

    public Island.Model.Quest.GatherObjectModel Model { get { return composition.Model; } }

    public Animal Animal { get; protected set; }

    protected UnityEngine.SphereCollider sphereCollider;

    protected bool initialized = false;
    protected bool operating = false;

    protected override void Awake()
    {
      Enemies.Add(this);
      base.Awake();
      this.autoSetTargetPoint = false;
      this.composition = GetComponent<GatherObjectComposition>();

      this.Animal = GetComponent<Animal>();

      this.photonSynchronizer = new PhotonSynchronizer(this, photonView, ps => this.isMine);

      this.holder = FindObjectOfType<EnemyPositionHolder>();

      // Runs once: after the composition reports Awaked true, it waits for the map manager's Ready
      // to be true.
      this.composition.Awaked
        .Where(a => a)
        .Take(1)
        .SelectMany(__ => this.mapManager.Ready.Where(a => a))
        .Subscribe(_ =>
        {
          this.holder.Register(this);

          this.CurrentTile = this.mapManager.GetTile(this.Model.X, this.Model.Y);

          Load3DModel();

          Vector3 popPoint = Vector3.zero;

          var lastPos = this.holder.GetLastPosition(this);
          // An enemy with a remembered position, such as one respawned with the same obj_id,
          // reappears there. Otherwise it uses the placeholder position, rotated by 90° times the
          // tile rotation. For example, rotation 2 turns it by 180°.
          if (lastPos == null)
          {
            var tile = this.mapManager.GetQuestMap(this.CurrentTile);
            var point = tile.GetPlacehoder(this.Model);
            popPoint = (Quaternion.Euler(0f, 90f * this.CurrentTile.rotation, 0f) * point.Transform.localPosition);
          }
          else 
          {
              var lastPositionNullable = this.holder.GetLastPosition(this);
              popPoint = (Vector3) lastPositionNullable;
          }

          MoveToImmediate(popPoint);
          this.startPosition = this.receivedPosition = popPoint;


          InitializeAnimal(this.startPosition);

          //HPが0になったら

          this.Model.hp
            .Where(e => this.Model.hp.Value == 0)
            .Take(1)
            .SelectMany(__ =>
            {
              // Zip finishes only when both sides have fired. So removal waits for the later of
              // the death animation and a 1 second timer.
              return Observable.Zip(
                // A hidden enemy's animation does not run, so being hidden ends the wait for it.
                this.StartDeadAnimation()
                .Merge(Observable.EveryUpdate().Where(___ => !isShow).Select(___ => Unit.Default))
                .Take(1),
                Observable.Timer(TimeSpan.FromSeconds(1))
                .Select(___ => Unit.Default),
                (a, b) => Unit.Default
              );
            })
            .SelectMany(__ => Observable.EveryUpdate())
            .Where(__ => PhotonNetwork.isMasterClient)
            .Subscribe(__ =>
            {
              PhotonNetwork.Destroy(gameObject);
            })
            .AddTo(disposables);

          // Starts hidden. OnPreUpdate shows the enemy once it is on the local player's tile.
          Hide();

        });

    }

    protected void InitializeAnimal(Vector3 popPoint)
    {
      GameObject go = new GameObject();
      go.transform.position = popPoint;
      this.Animal.OnInitialize(go);
      (this.Animation as EnemyAnimation).TypeId = this.Animal.animalType.type_id;

      // OnMineUpdate and OnOtherUpdate do nothing until this flag is set.
      this.initialized = true;
    }

    protected void Load3DModel()
    {
      var prefab = Util.InstantiateFromBundle("Prefabs/Quest/Objects/Animals/mod_" + this.Model.animal_id.ToString());
      prefab.transform.parent = meshParent;
      prefab.transform.localPosition = Vector3.zero;
      prefab.transform.localScale = Vector3.one;
      Util.ChangeLayer(prefab.transform, this.myGameObject.layer);

      var ea = prefab.AddComponent<EnemyAnimation>();
      ea.ModelId = this.Model.animal_id;

      neckRotation = prefab.AddComponent<NeckRotation>();

      this.animalModel = prefab;

      this.characterAnimation = ea;

      // The prefab must carry a SphereCollider. Its center and radius are copied onto a trigger
      // sphere on the root object, which Show and Hide then enable and disable.
      var physicsSphere = prefab.GetComponent<SphereCollider>();
      var trrigerSphere = this.myGameObject.AddComponent<SphereCollider>();
      trrigerSphere.center = physicsSphere.center;
      trrigerSphere.radius = physicsSphere.radius;
      trrigerSphere.isTrigger = true;

      this.sphereCollider = trrigerSphere;
    }

    protected override void OnPreUpdate()
    {
      base.OnPreUpdate();

      if (isSameTile)
      {
        this.Show();
      }
      else
      {
        this.Hide();
      }
    }

    protected override void Show()
    {
      base.Show();
      if (!mapManager.Ready.Value) return;
      if (this.sphereCollider != null) this.sphereCollider.enabled = true;
    }

    protected override void Hide()
    {
      base.Hide();

      if (!mapManager.Ready.Value) return;
      if (this.sphereCollider != null) this.sphereCollider.enabled = false;
    }

    protected override void OnMineUpdate()
    {
      if (this.Model.hp.Value == 0 || !initialized) return;

      base.OnMineUpdate();

      // OnOperatorChange(true) is called only on the first owner frame after control was
      // elsewhere.
      if (operating == false)
      {
        this.Animal.OnOperatorChange(true);
      }

      operating = true;

      this.Animal.AnimalUpdate();

    }

    protected override void OnOtherUpdate()
    {
      if (this.Model.hp.Value == 0 || !initialized) return;

      base.OnOtherUpdate();

      // When control has just moved to another client, the local state machine is reset to a new
      // idle state and any pending state is dropped. This way only the owner drives behaviour.
      if (operating == true)
      {
        Debug.Log("Enemy#OnOtherUpdate");
        if (this.state != null)
        {
          this.state.Dispose();
          this.state = this.BaseState;
        }
        if (this.scheduledState != null)
        {
          this.scheduledState.Dispose();
          this.scheduledState = null;
        }

        this.Animal.OnOperatorChange(false);

      }

      operating = false;

      this.Animal.OtherAnimalUpdate();

    }

    public override bool Target()
    {
      var isSuccess = base.Target();
      if (isSuccess)
      {
        // If the composition refuses the target, Untarget undoes the base class targeting so the
        // two stay in step.
        isSuccess = composition.Target(this);

        if (isSuccess)
        {
          Debug.Log(this.Model.animal_id);

          switch (this.Animal.animalType.type_id)
          {
            case 3001:
              SoundManager.Instance.PlaySE("Sounds/Quest/SE/53");
              break;
            case 3005:
              SoundManager.Instance.PlaySE("Sounds/Quest/SE/55");
              break;
            case 3007:
              SoundManager.Instance.PlaySE("Sounds/Quest/SE/57");
              break;
            case 3004:
              SoundManager.Instance.PlaySE("Sounds/Quest/SE/60");
              break;
            case 3008:
              SoundManager.Instance.PlaySE("Sounds/Quest/SE/63");
              break;
          }
        }
        else
        {
          this.Untarget();
        }
      }

      return isSuccess;

    }

    public override void Untarget()
    {
      base.Untarget();
      composition.UnTarget();
    }

    public QuestRequestObject ApplyDamage(Player attacker, int attack_request_id, int item_id, bool tension_max, out AttackHitType hitType)
    {

      var now = Timer.NowUnixTime();
      var damage = CalculateDamage.Calculate(Island.Master.Item.Get(item_id).rarity, attacker.Tension.Value, now);

      // HP is clamped at 0. A hit of 30 on 20 HP sends 0, which is what the death pipeline in
      // Awake waits for.
      var hp = Math.Max(0, this.Model.hp.Value - damage.damage);

      hitType = damage.hitType;

      // A client that is not the owner plays the hit reaction locally right away. It plays "06"
      // (EnemyAnimation.Die) when the hit is lethal, or "07" (Damage) when the hit type is not a
      // plain Hit. It then sends the result to the owner.
      if (isMine == false)
      { 
        if (hp == 0 && this.Animation.PlayingName != "06")
        {
          var controller = RemoteControllManager.GetController();
          if (controller != null)
          {
            controller.LookAt(attacker.Position);
            var commandId = controller.PlayAnimation("06");
          }
        }
        else if (hitType != AttackHitType.Hit && this.Animation.PlayingName != "07")
        {
          var controller = RemoteControllManager.GetController();
          if (controller != null)
          {
            controller.LookAt(attacker.Position);
            var commandId = controller.PlayAnimation("07");
            this.Animation.Observe(AnimationTimings.End, commandId)
              .Subscribe(pid =>
              {
                // The controller is disposed when the damage animation ends. The death branch
                // keeps it.
                controller.Dispose();
              });
          }
        }

        RemoteInvoke("ReceiveApplyDamage", owner, attacker.PhotonPlayer.ID, item_id, (int)hitType, hp);
      }
      else
      {
        ReceiveApplyDamage(attacker.PhotonPlayer.ID, item_id, (int)hitType, hp);
      }


      return composition.ApplyDamage(attacker, attack_request_id, item_id, now, tension_max);
    }

    public QuestRequestObject ApplyDamage(Player attacker, int attack_request_id, int item_id, bool tension_max)
    {
      AttackHitType hitType;

      return ApplyDamage(attacker, attack_request_id, item_id, tension_max, out hitType);
    }

    public bool GetImpact()
    {
      return state.isImpact;
    }

    public void DisposeState()
    {
      this.state.EndAttack();
    }

    [PunRPC]
    protected void ReceiveApplyDamage(int attacker_actor_id, int item_id, int hitType, int hp)
    {
      // Only the owner acts. It schedules a StateApplyDamage, and that state shares a subject with
      // the Animal so both see its completion. The attacker is null when their actor id is not in
      // Player.Players.
      if(isMine)
      { 
        Player attacker = Player.Players.ContainsKey(attacker_actor_id) ? Player.Players[attacker_actor_id] : null;

        Subject<Unit> subject = new Subject<Unit>();

        var applyDamage = new State.Enemy.StateApplyDamage(this, attacker, item_id, (AttackHitType)hitType, hp, subject);
        this.Animal.OnApplyDamage(subject, attacker);

        this.scheduledState = applyDamage;
      }

    }


    public IObservable<Unit> AttackCharacter(Player target, int attack_type)
    {
      Subject<Unit> subject = new Subject<Unit>();

      // Replaces any pending scheduled state. The caller gets the subject only as an observable,
      // so it cannot push into it.
      this.scheduledState = new State.Enemy.StateAttackCharacter(this, target, attack_type, subject);

      return subject.AsObservable();
    }

    protected void OnPhotonSynchronizer(PhotonStream stream, PhotonMessageInfo info)
    {
      if (stream.isWriting)
      {
        this.Send(stream, info);
      }
      else
      {
        this.Receive(stream, info);
      }

    }

    protected override void Send(PhotonStream stream, PhotonMessageInfo info)
    {
      base.Send(stream, info);

      // Animal data follows whenever the base classes wrote theirs (placed on a tile), which is
      // what Receive expects to read.
      if (CurrentTile != null)
      {
        this.Animal.OnSend(stream, info);
      }

    }

    protected override void Receive(PhotonStream stream, PhotonMessageInfo info)
    {
      base.Receive(stream, info);

      // Animal data is read only after InitializeAnimal has run.
      if (initialized)
      {
        this.Animal.OnReceive(stream, info);
      }
    }

    /// <summary>
    /// Left empty, so the base class's serialization is not run from here.
    /// </summary>
    protected override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }

    protected IObservable<Unit> StartDeadAnimation()
    {
      // With no animation it completes at once, so the death wait is then bounded by the 1 second
      // timer.
      if(this.Animation == null)
        return Observable.Return(Unit.Default);

      switch (this.Animal.animalType.type_id)
      {
        case 3001:
          SoundManager.Instance.PlaySE("Sounds/Quest/SE/54");
          break;
        case 3005:
          SoundManager.Instance.PlaySE("Sounds/Quest/SE/56");
          break;
        case 3007:
          SoundManager.Instance.PlaySE("Sounds/Quest/SE/59");
          break;
        case 3004:
          SoundManager.Instance.PlaySE("Sounds/Quest/SE/62");
          break;
        case 3008:
          SoundManager.Instance.PlaySE("Sounds/Quest/SE/64");
          break;
      }

      return this.Animation
        .Observe(AnimationTimings.End, this.Animation.Play("06", false))
        .Select(_ => Unit.Default);
    }

    protected override void OnDestroy()
    {
      // Removed from the static list before the base teardown, so searches no longer find a dying
      // enemy.
      Enemies.Remove(this);
      base.OnDestroy();

      if (this.photonSynchronizer != null)
      {
        this.photonSynchronizer.Dispose();
      }
    }
  }
}
