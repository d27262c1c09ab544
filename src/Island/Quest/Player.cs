/*
 * Represents one quest participant, local or remote, on top of Human, and keeps every copy of that
 * player in sync over Photon. Awake registers the instance in the static Players table by owner id
 * and sets up reactive Tension and Stamina values. From these it derives a delayed IsDead flag,
 * visual effects and, for the local copy, knock-down and menu handling. Position is exchanged
 * through raw Photon events when a quest starts, while the stream in Send and Receive carries the
 * leader flag, tension and stamina every tick. Tapping a player opens a fan menu whose callbacks
 * schedule states (emotions, item use, gathering, damage), which Human then runs.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;
using Island.Model;
using Island.Master;
using Island.Model.Quest;
using Island.Quest;
using LitJson;
using Photon;
using UniRx;
using UnityEngine;
using Island.Quest.State;
using Random = UnityEngine.Random;
using System;
using System.Collections.Generic;
using System.Linq;
using StateBasic = Island.Quest.State.Player.StateBasic;
using StateWinning = Island.Quest.State.Player.StateWinning;
using StateJoy = Island.Quest.State.Player.StateJoy;
using StateAngry = Island.Quest.State.Player.StateAngry;
using StateWaveHand = Island.Quest.State.Player.StateWaveHand;
using StateDisappointed = Island.Quest.State.Player.StateDisappointed;
using StateSurprised = Island.Quest.State.Player.StateSurprised;
using StateQuestion = Island.Quest.State.Player.StateQuestion;
using StateNod = Island.Quest.State.Player.StateNod;
using StateClap = Island.Quest.State.Player.StateClap;
using StateOrz = Island.Quest.State.Player.StateOrz;
using StateSit = Island.Quest.State.Player.StateSit;
using StatePickUp = Island.Quest.State.Player.StatePickUp;
using StateJointEmotion = Island.Quest.State.Player.StateJointEmotion;
using StateAttackTree = Island.Quest.State.Player.StateAttackTree;
using StateAttackMine = Island.Quest.State.Player.StateAttackMine;
using StateAttackFishing = Island.Quest.State.Player.StateAttackFishing;
using StateAttackEnemy = Island.Quest.State.Player.StateAttackEnemy;
using StateApplyDamage = Island.Quest.State.Player.StateApplyDamage;
using StateUseItemForFriend = Island.Quest.State.Player.StateUseItemForFriend;
using IEnumerator = System.Collections.IEnumerator;
using Vector3 = UnityEngine.Vector3;
using StateLie = Island.Quest.State.Player.StateLie;
using Island;
using Island.UI;
using Island.UI.Quest;

namespace Island.Quest
{
  public class Player : Human 
  {
    /// <summary>
    /// Maps each Photon owner id to its Player; Awake overwrites an existing entry for the same
    /// owner, and OnDestroy removes it unless the application is quitting.
    /// </summary>
    public static Dictionary<int, Player> Players = new Dictionary<int, Player>();
    protected static Subject<Player> onPlayerCreate = new Subject<Player>();
    protected static Subject<Player> onPlayerDestroy = new Subject<Player>();
    protected Subject<QuestMapTile> currentTileChanges = new Subject<QuestMapTile>();

    /// <summary>
    /// Emotions a player can perform alone; OnClickEmotion needs a case for each entry, or choosing
    /// it does nothing.
    /// </summary>
    protected readonly List<Emotion> SingleEmotions = new List<Emotion>()
    {
      Emotion.Joy,
      Emotion.Angry,
      Emotion.WaveHand,
      Emotion.Surprised,
      Emotion.Disappointed,
      Emotion.Question,
      Emotion.Nod,
      Emotion.Clap,
      Emotion.Orz,
      Emotion.Sit,
      Emotion.Liein,
    };

    /// <summary>
    /// Emotions that need a partner; they are offered only in the menu of another player and are
    /// handled by OnClickJointEmotion.
    /// </summary>
    protected readonly List<Emotion> JointEmotions = new List<Emotion>()
    {
      Emotion.JointHandshake,
      Emotion.JointHug,
    };

    public static Player LocalPlayer { get; protected set; }
    public static Vector3 LastPosition { get; protected set; }

    public static IObservable<Player> OnPlayerCreate
    {
      get { return onPlayerCreate.AsObservable(); }
    }

    public static IObservable<Player> OnPlayerDestroy
    {
      get { return onPlayerDestroy.AsObservable(); }
    }

    public PhotonPlayer PhotonPlayer
    {
      get { return photonView.owner; }
    }

    /// <summary>
    /// Built lazily, on first access, from the "user_info" Hashtable in the owner's Photon custom
    /// properties.
    /// </summary>
    public UserInfo UserInfo
    {
      get
      {
        if (userInfo == null)
        {
          userInfo = new UserInfo((Hashtable)PhotonPlayer.customProperties["user_info"]);
        }
        return userInfo;
      }
    }

    public PlayerBillboard PlayerBillboard { get; protected set; }
    public ReactiveProperty<int> Tension { get; protected set; }
    public ReactiveProperty<int> Stamina { get; protected set; }
    public ReactiveProperty<bool> IsDead { get; protected set; }
    public Contribution Contribution { get; protected set; }
    public ReactiveProperty<bool> IsLeaderPlayer { get; protected set; }

    protected UserInfo userInfo;
    protected QuestMapTile currentTile;
    public IObservable<QuestMapTile> CurrentTileChanges { get { return currentTileChanges.AsObservable(); } }
    public override QuestMapTile CurrentTile
    {
      get { return currentTile; }
      // Only the owning client reacts to a new tile. Leaders are re-appointed on every assignment,
      // but CurrentTileChanges fires only when the tile actually differs. Remote copies get their
      // tile events from Receive instead.
      set
      {
        var old = currentTile;
        currentTile = value;

        if (isMine)
        {
          if (leaderManager != null)
          {
            leaderManager.AppointLeaders();
          }
          if (currentTile != old)
          {
            currentTileChanges.OnNext(currentTile);
          }
        }
      }
    }
    protected Punicon punicon;
    protected GameObject tensionMax;
    protected GameObject tensionLow;
    protected GameObject tensionUp;
    protected GameObject tensionDown;
    protected LeaderManager leaderManager;
    protected QuestManager questManager;
    protected int staminaDeltaPer2Seconds;
    protected float movingElapsed;

    /// <summary>
    /// A fresh StateBasic is built on each read, so callers never share a state instance.
    /// </summary>
    protected override Island.Quest.State.State BaseState
    {
      get { return new StateBasic(this); }
    }

    protected override void Awake()
    {
      base.Awake();

      tensionMax = Util.Instantiate("FX/tension_hi");
      tensionMax.transform.parent = meshParent;
      tensionMax.transform.localPosition = Vector3.zero;
      tensionMax.SetActive(false);
      tensionLow = Util.Instantiate("FX/tention_low_3d");
      tensionLow.transform.parent = meshParent;
      tensionLow.transform.localPosition = Vector3.zero;
      tensionMax.SetActive(false);

      // Indexing covers re-creation for the same owner: the newer object replaces the older one
      // instead of Add throwing on a duplicate key.
      if (Players.ContainsKey(photonView.ownerId))
      {
        Players[photonView.ownerId] = this;
      }
      else
      {
        Players.Add(photonView.ownerId, this);
      }

      IsLeaderPlayer = new ReactiveProperty<bool>(false);
      punicon = FindObjectOfType<Punicon>();
      questManager = FindObjectOfType<QuestManager>();
      leaderManager = FindObjectOfType<LeaderManager>();

      Contribution = new Contribution(GlobalObject.Instance.NextQuestData, this).AddTo(disposables);

      CharacterAnimation animation = Animation as CharacterAnimation;
      // Appearance is read here straight from custom properties, without the lazy UserInfo
      // property, so the sex is set before the animation resources load.
      UserInfo userInfo = new UserInfo((Hashtable)PhotonPlayer.customProperties["user_info"]);
      animation.SetSex((Sex)userInfo.looks.sex);
      animation.LoadResources();

      if (isMine)
      {
        LocalPlayer = this;
        TrackingCamera.Instance.ChangeTrackingTarget(this);
        currentTile = mapManager.CurrentTile;
        // The local copy mirrors User.Instance through the UniRx source constructor, so its values
        // follow the user's tension and stamina and are then streamed to the others in Send.
        Tension = new ReactiveProperty<int>(User.Instance.Tension, User.Instance.Tension.Value);
        Stamina = new ReactiveProperty<int>(User.Instance.Stamina, User.Instance.Stamina.Value);
        int user_id = (int)PhotonPlayer.customProperties["user_id"];
        // A friend's item use reaches this client as an event on the error-ignored status stream.
        // Only UseItemForFriend events addressed to this user's id apply the stamina gain and the
        // imported tension data.
        NetworkManager.StatusErrorIgnored
        .Where(e => e.eventCode == CustomEventCode.UseItemForFriend)
        .Where(e => (int)e.GetHash()["to_user_id"] == user_id)
        .Subscribe(e =>
        {
          int stamina_add = (int)e.GetHash()["stamina_add"];
          User.Instance.AddStamina(stamina_add);
          User.Instance.ImportTensionData(new TensionData((Hashtable)e.GetHash()["tension_data"]));
        })
        .AddTo(disposables);

        var creation = PhotonNetwork.Instantiate("Prefabs/UI/Quest/PlayerBillboard", Vector3.zero, Quaternion.identity, 0);
        PlayerBillboard = creation.GetComponent<PlayerBillboard>();

        var mission = GlobalObject.Instance.SelectMission;
        if (mission != null)
        {
          // stamina_move is negated so that AddMovingTime can add it directly; for example, a
          // stage value of 3 costs 3 stamina for every 2 seconds of movement.
          staminaDeltaPer2Seconds = -mission.Stage.stamina_move;
        }
      }
      else
      {
        // Placeholder values for remote copies; the first Receive overwrites them with the owner's
        // real numbers.
        Tension = new ReactiveProperty<int>(1000);
        Stamina = new ReactiveProperty<int>(500);
      }
      Tension.AddTo(disposables);
      Stamina.AddTo(disposables);

      // Reaching 0 stamina starts a 10-second timer, and Switch drops that timer as soon as
      // stamina changes. A player becomes dead only if stamina is still 0 when it fires. For
      // example, stamina hits 0 at t=0 and recovers to 40 at t=4, so IsDead stays false; any
      // non-zero value maps to false at once.
      IsDead = Stamina
        .Select(stamina => stamina == 0 ? Observable.Timer(TimeSpan.FromSeconds(10)) : Observable.Return(0L))
        .Switch()
        .Select(_ => Stamina.Value == 0)
        .ToReactiveProperty(Stamina.Value == 0);
      IsDead.AddTo(disposables);

      if (isMine)
      {
        // When the local player revives while its own menu is open, which at that point is the
        // continue-only menu, the menu is closed so the full menu can be opened again. Skip(1)
        // ignores the initial value.
        IsDead
        .Skip(1)
        .Where(r => r == false)
        .Where(r => IsTarget)
        .Where(r => FanMenu.Instance.IsShow)
        .Subscribe(_ =>
        {
          FanMenu.Instance.Hide();
        })
        .AddTo(disposables);

        // Stamina at 0 knocks the player down until it comes back.
        Stamina.Where(stamina => stamina == 0).Subscribe(_ => scheduledState = new Island.Quest.State.Player.StateNoStamina(this)).AddTo(disposables);
      }

      GameObject cureFxPrefab = Pool.Load<GameObject>("FX/stamina_up");
      // Zip with the same stream shifted by one pairs each value with its predecessor, for example
      // (300, 350), so the cure effect spawns only on an increase.
      Stamina
      .Zip(Stamina.Skip(1), (previous, current) => new { previous, current })
      .Where(anon => anon.previous < anon.current)
      .Subscribe(anon =>
      {
        GameObject.Instantiate(cureFxPrefab, Position, Quaternion.identity);
      })
      .AddTo(disposables);

      Tension.Subscribe(value =>
      {
        // The high-tension effect shows only at exactly TensionMax; the low effect shows for any
        // value under 100.
        tensionMax.SetActive(value == Constants.TensionMax);
        tensionLow.SetActive(100 > value);
      })
      .AddTo(disposables);

      // Skip(1) keeps the initial value from playing a sound. The direction of each change is
      // judged against User.Instance.Tension.Previous, and every rise or fall spawns a new effect
      // object above the head.
      Tension
      .Skip(1)
      .Subscribe(value =>
      {
        if (value > User.Instance.Tension.Previous)
        {
          SoundManager.Instance.PlaySE("Sounds/Common/SE/29");
          tensionUp = Util.Instantiate("FX/tention_up_3d");
          tensionUp.transform.parent = meshParent;
          tensionUp.transform.localPosition = new Vector3(0f, 1.8f, 0f);
          tensionUp.SetActive(true);
        }
        if (value < User.Instance.Tension.Previous)
        {
          SoundManager.Instance.PlaySE("Sounds/Common/SE/30");
          tensionDown = Util.Instantiate("FX/tention_dw_3d");
          tensionDown.transform.parent = meshParent;
          tensionDown.transform.localPosition = new Vector3(0f, 1.8f, 0f);
          tensionDown.SetActive(true);
        }
      })
      .AddTo(disposables);

      // OnEventCall is static, so every Player instance sees every raw event; the handler filters
      // them, and OnDestroy must unhook it.
      PhotonNetwork.OnEventCall += ReceiveSyncCharacterPosition;

      onPlayerCreate.OnNext(this);
    }

    protected void OnQuestInit()
    {
      // Broadcasts this player's position with needReply set, so every other client answers with
      // its own position directly to this one.
      SendSyncCharacterPosition(true);
    }

    protected void SendSyncCharacterPosition(bool needReply, int target_id = 0)
    {
      Debug.Log(CurrentTile);
      // The keys here must match those read in ReceiveSyncCharacterPosition. The tile travels as
      // grid X and Y and is resolved again through mapManager on the receiving side.
      var data = new Hashtable
      {
        { "position", myTransform.position },
        { "rotation", meshParent.rotation },
        { "X", CurrentTile.X },
        { "Y", CurrentTile.Y },
        { "needReply", needReply },
      };
      var option = new RaiseEventOptions();
      // An id of 0 means a broadcast; a non-zero id restricts delivery to that single actor, which
      // is how replies are aimed back at the asker.
      if (target_id != 0)
      {
        option.TargetActors = new int[] { target_id };
      }
      option.Receivers = ReceiverGroup.Others;
      PhotonNetwork.RaiseEvent(CustomEventCode.SyncCharacterPosition, data, true, option);
    }

    protected void ReceiveSyncCharacterPosition(byte eventCode, object content, int senderId)
    {
      if (eventCode != CustomEventCode.SyncCharacterPosition)
      {
        return;
      }
      var data = (Hashtable)content;
      // The event describes this copy's owner, so position, rotation and tile are applied. The
      // tile is written to the field, which skips the setter's leader appointment and change
      // event.
      if (senderId == photonView.ownerId)
      { // update position
        myTransform.position = (Vector3)data["position"];
        meshParent.rotation = (Quaternion)data["rotation"];
        currentTile = mapManager.GetTile((int)data["X"], (int)data["Y"]);
      }
      else
      {
        bool needReply = (bool)data["needReply"];
        // Another client is asking. Only the locally owned instance answers, and its reply carries
        // needReply false so the exchange stops after one round.
        if (needReply && isMine)
        {
          SendSyncCharacterPosition(false, senderId);
        }
      }
    }

    protected override void OnMineUpdate()
    {
      base.OnMineUpdate();

      // The stick's 2D input is moved onto the XZ plane and then turned into camera space, so
      // pushing up moves away from the camera.
      Vector3 input = punicon.GetInput();
      input = new Vector3(input.x, 0f, input.y);
      input = TrackingCamera.Instance.Transform.TransformDirection(input);
      NextInput = input;

      if (ObjectBase.TargetObject != null)
      {
        // Moving drops the current target when the target is this player itself or a DropItem;
        // other targets stay locked while walking.
        if ((IsTarget && NextInput != Vector3.zero) || (ObjectBase.TargetObject is DropItem && NextInput != Vector3.zero))
        {
          ObjectBase.TargetObject.Untarget();
        }
      }

      LastPosition = Position;
    }

    protected override void OnOtherUpdate()
    {
      base.OnOtherUpdate();

      // A remote player that the local player has targeted is untargeted once they stand on
      // different tiles.
      if (ObjectBase.TargetObject != null && LocalPlayer != null && ObjectBase.TargetObject == this && CurrentTile != null && LocalPlayer.CurrentTile != CurrentTile)
      {
        Untarget();
      }
    }

    public override bool Target()
    {
      if (!base.Target())
      {
        return false;
      }

      SoundManager.Instance.PlaySE("Sounds/Common/SE/3");

      // Three menus are possible: the local player alive gets emotions, item use and discarding;
      // the local player dead gets only the continue option; any other player gets joint emotions,
      // item use on that player and presents. Only the items with positive stamina are listed
      // under the use option.
      if (isMine)
      {
        if (!IsDead.Value)
        {
          var command = new FanMenuAdapter(
            new FanMenuAdapter[]
            {
              new FanMenuAdapter("エモーション", SingleEmotions, OnClickEmotion),
              new FanMenuAdapter("つかう", new FanMenuAdapter[]{
                  new FanMenuAdapter("リュック", GlobalObject.Instance.UserRucksack.GetReadOnlySubset(item =>0 < item.stamina, false),model => OnClickUseItemForMyself(model, GlobalObject.Instance.UserRucksack)),
                  new FanMenuAdapter("倉庫", GlobalObject.Instance.UserWarehouse.GetReadOnlySubset(item =>0 < item.stamina, false),model => OnClickUseItemForMyself(model, GlobalObject.Instance.UserWarehouse)),
                  }),
              new FanMenuAdapter("リュック", GlobalObject.Instance.UserRucksack.GetReadOnlySubset(null, false),OnClickDiscardItem)
            }
            );
          FanMenu.Instance.Show(command);
        }
        else
        {
          var command = new FanMenuAdapter(
            new FanMenuEntity.SingleContent(1, "コンティニュー"),
            (entity) =>
            {
              QuestManager.Instance.AskContinue();
              return Observable.Return(0f);
            });
          FanMenu.Instance.Show(new FanMenuAdapter(
            new FanMenuAdapter[]
            {
              command,
            }
            ));
        }

        // Targeting oneself releases the lock-on circle and the camera lock, while targeting
        // others leaves them in place.
        LockOnCircle.Instance.LockOff();
        TrackingCamera.Instance.LockOff();
      }
      else
      {
        var command = new FanMenuAdapter(
          new FanMenuAdapter[] { 
            new FanMenuAdapter("エモーション", JointEmotions,model=>OnClickJointEmotion(model, this)),
            new FanMenuAdapter("つかう", new FanMenuAdapter[]{
                  new FanMenuAdapter("リュック", GlobalObject.Instance.UserRucksack.GetReadOnlySubset(item =>0 < item.stamina, false),model => LocalPlayer.UseItemForFriend(model.Item.item_id, GlobalObject.Instance.UserRucksack, this)),
                  new FanMenuAdapter("倉庫", GlobalObject.Instance.UserWarehouse.GetReadOnlySubset(item =>0 < item.stamina, false),model => LocalPlayer.UseItemForFriend(model.Item.item_id, GlobalObject.Instance.UserWarehouse, this)),
                  }),
            new FanMenuAdapter("プレゼント", questManager.Inventory.GetReadOnlySubset(null, false), OnClickPresentItem)
          }
          );
        FanMenu.Instance.Show(command);
      }
      return true;
    }

    public virtual void AddMovingTime(float span)
    {
      movingElapsed += span;
      // Only whole 2-second blocks are charged and the remainder carries over. For example, 1.5 s
      // stored plus 1.2 s gives 2.7 s: count is 1, 0.7 s stays, and stamina changes by
      // staminaDeltaPer2Seconds once.
      var count = Mathf.FloorToInt(movingElapsed / 2);
      if (0 < count)
      {
        movingElapsed -= 2 * count;
        User.Instance.AddStamina(staminaDeltaPer2Seconds * count);
      }
    }

    protected IObservable<float> OnClickEmotion(FanMenuEntity model)
    {
      // An emotion missing from this switch leaves scheduledState unchanged; the menu always gets
      // an immediate 0.
      switch (model.Emotion)
      {
        case Emotion.Joy:
          scheduledState = new StateJoy(this);
          break;
        case Emotion.Angry:
          scheduledState = new StateAngry(this);
          break;
        case Emotion.WaveHand:
          scheduledState = new StateWaveHand(this);
          break;
        case Emotion.Surprised:
          scheduledState = new StateSurprised(this);
          break;
        case Emotion.Disappointed:
          scheduledState = new StateDisappointed(this);
          break;
        case Emotion.Question:
          scheduledState = new StateQuestion(this);
          break;
        case Emotion.Nod:
          scheduledState = new StateNod(this);
          break;
        case Emotion.Clap:
          scheduledState = new StateClap(this);
          break;
        case Emotion.Orz:
          scheduledState = new StateOrz(this);
          break;
        case Emotion.Sit:
          scheduledState = new StateSit(this);
          break;
        case Emotion.Liein:
          scheduledState = new StateLie(this);
          break;
      }
      return Observable.Return(0f);
    }

    protected virtual IObservable<float> OnClickUseItemForMyself(FanMenuEntity model, Inventory useFrom)
    {
      Debug.Log("自分にアイテム使用");

      var item = Island.Master.Item.Get(model.Item.item_id);

      // Nothing happens unless one unit of the item can be taken from the chosen inventory.
      if ( !useFrom.CanConsumeItem(new ItemPair(model.Item.item_id, 1)) )
      {
        return Observable.Return(0f);
      }

      // Items restoring both values may be used when only one value is full, but only after a
      // confirmation popup. When both are full they are refused, and when neither is full they are
      // used at once.
      if (0 < item.stamina && 0 < item.tension)
      {
        if (Stamina.Value == Constants.StaminaMax && Tension.Value == Constants.TensionMax)
        {
          SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
          MessageNotice.Instance.Show("もうスタミナとテンションは満タンだ！");
          return Observable.Return(0f);
        }
        else if (Stamina.Value == Constants.StaminaMax || Tension.Value == Constants.TensionMax)
        {
          if (Tension.Value == Constants.TensionMax)
          {
            // These two specific item ids are refused while tension is at maximum.
            if (model.Item.item_id == 5012145 || model.Item.item_id == 5012150)
            {
              SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
              MessageNotice.Instance.Show("フィーバー中だから使えないよ！");
              return Observable.Return(0f);
            }
          }

          SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
          string message = Stamina.Value == Constants.StaminaMax ? "スタミナはもう満タンだけど\nテンションだけ回復する？" : "テンションはもう満タンだけど\nスタミナだけ回復する？";
          // The popup path returns at once with this subject. The positive button forwards the
          // usage result, while cancel or close complete it with no value; Take(1) ends the
          // sequence after the first value.
          var result = new Subject<float>();
          TextPopup.Create()
          .SetTitle("アイテム使用")
          .SetText(message)
          .SetPositive("使う", () =>
          {
            SoundManager.Instance.PlaySE("Sounds/Common/SE/37");
            useFrom.UseItemForMyself(new ItemPair(model.Item.item_id, 1), QuestManager.Instance.SameTileWithTensionMax.Value)
            .Subscribe(f =>
            {
              result.OnNext(f);
            });
            Fragments.Pop();
          })
          .SetNegative("キャンセル", () =>
          {
            result.OnCompleted();
            Fragments.Pop();
          })
          .SetClose(() =>
          {
            result.OnCompleted();
            Fragments.Pop();
          })
          .PushTo();
          return result.AsObservable().Take(1);
        }
        SoundManager.Instance.PlaySE("Sounds/Common/SE/37");
        return useFrom.UseItemForMyself(new ItemPair(model.Item.item_id, 1), QuestManager.Instance.SameTileWithTensionMax.Value);
      }
      else if (0 < item.stamina)
      {
        if (Stamina.Value == Constants.StaminaMax)
        {
          SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
          MessageNotice.Instance.Show("スタミナが満タンだ！");
          return Observable.Return(0f);
        }
        // Stamina-only items are silently ignored while the player counts as dead.
        if (!IsDead.Value)
        {
          return useFrom.UseItemForMyself(new ItemPair(model.Item.item_id, 1), QuestManager.Instance.SameTileWithTensionMax.Value);
        }
        return Observable.Return(0f);
      }
      else if (0 < item.tension)
      {
        if (Tension.Value == Constants.TensionMax)
        {
          SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
          MessageNotice.Instance.Show("テンションが満タンだ！");
          return Observable.Return(0f);
        }
        return useFrom.UseItemForMyself(new ItemPair(model.Item.item_id, 1), QuestManager.Instance.SameTileWithTensionMax.Value);
      }
      // Items that restore neither stamina nor tension are ignored.
      return Observable.Return(0f);
    }

    protected virtual IObservable<float> OnClickDiscardItem(FanMenuEntity model)
    {
      ItemPair item = new ItemPair(model.Item.item_id, 1);
      // Discarding is offered only if the rucksack holds at least one unit; otherwise an immediate
      // 0 is returned.
      if ( GlobalObject.Instance.UserRucksack.CanConsumeItem(item) )
      {
        var result = new Subject<float>();

        TextPopup.Create()
        .SetTitle("捨てる")
        .SetText(Island.Master.Item.Get(model.Item.item_id).name + "を捨てますか？")
        .SetPositive("はい", () =>
          {
            // 0.5 is emitted on confirmation, before the server call. The item leaves the local
            // rucksack only after QuestAPI.DiscardItem reports success, and the subject is then
            // completed.
            result.OnNext(0.5f);
            var request = QuestAPI.DiscardItem(item.item_id);
            request.Subscribe(_ =>
            {
              GlobalObject.Instance.UserRucksack.ConsumeItem(item);
              result.OnCompleted();
            });
            Fragments.Pop();
          })
        .SetNegative("いいえ", () =>
          {
            Fragments.Pop();
          })
        .SetOnHide(() =>
          {
            result.OnCompleted();
          })
        .PushTo();

        return result.AsObservable();
      }

      return Observable.Return(0f);
    }


    protected IObservable<float> OnClickJointEmotion(FanMenuEntity model, Player target)
    {
      // The action always runs on LocalPlayer with this instance as the partner, because the menu
      // is built on the tapped player.
      switch (model.Emotion)
      {
        case Emotion.JointHandshake:
          LocalPlayer.JointHandshake(target);
          break;
        case Emotion.JointHug:
          LocalPlayer.JointHug(target);
          break;
      }
      return Observable.Return(0f);
    }

    protected IObservable<float> OnClickPresentItem(FanMenuEntity model)
    {
        // The recipient is this player's user id from custom properties, and exactly one unit is
        // sent.
        return QuestManager.Instance.PresentManager.SendPresent((int)PhotonPlayer.customProperties["user_id"], new ItemPair(model.Item.item_id, 1));
    }

    public void PickUp(QuestItem item)
    {
      scheduledState = new StatePickUp(this, item);
    }

    public virtual void Winning()
    {
      scheduledState = new StateWinning(this);
    }

    public void JointHandshake(Player target)
    {
      // The float is the distance passed to StateJointEmotion, 0.6 for a handshake and 1.0 for a
      // hug.
      JointEmotion(target, Emotion.JointHandshake, 0.6f);
    }

    public void JointHug(Player target)
    {
      JointEmotion(target, Emotion.JointHug, 1.0f);
    }

    protected void JointEmotion(Player target, Emotion emotion, float distance)
    {
      scheduledState = new StateJointEmotion(this, target, emotion, distance);
    }

    public IObservable<bool> GetJointEmotionAccept(int sender_actor_id, Emotion emotion, float distance)
    { 
      // Asks the owner of this character through a request RPC; the untyped answer is cast back to
      // bool.
      return Request("ReceiveJointEmotionRequest", owner, new object[] { sender_actor_id, (int)emotion, distance }).Select(a => (bool)a);
    }

    [PunRPC]
    protected IObservable<object> ReceiveJointEmotionRequest(int sender_actor_id, int emotion, float distance)
    {
      // If the sender has no registered Player, the request is declined with false.
      if (!Players.ContainsKey(sender_actor_id))
      {
        return Observable.Return<object>(false);
      }
      var reply = new Subject<bool>();
      // The receive state calls one of the two callbacks to accept or decline; Take(1) makes the
      // reply a single value.
      scheduledState = new Island.Quest.State.Player.StateReceiveJointEmotion(this, Players[sender_actor_id], (Emotion)emotion, distance, () =>
        {
          reply.OnNext(true);
        }, () =>
        {
          reply.OnNext(false);
        }
      );
      return reply.AsObservable().Select(r => (object)r).Take(1);
    }

    public void AttackGatherObject(IGatherObject gatherObject, int item_id, IObserver<float> coolTimeObserver)
    {
      // A depleted object is not attacked: the cooldown observer gets 0 and completes at once. A
      // gather type not listed below schedules nothing.
      if (gatherObject.Model.hp.Value == 0)
      {
        coolTimeObserver.OnNext(0f);
        coolTimeObserver.OnCompleted();
        return;
      }
      switch (gatherObject.Model.gather_type)
      {
        case GatherType.Tree:
          scheduledState = new StateAttackTree(this, gatherObject, item_id, coolTimeObserver);
          break;
        case GatherType.Mine:
          scheduledState = new StateAttackMine(this, gatherObject, item_id, coolTimeObserver);
          break;
        case GatherType.Fishing:
          scheduledState = new StateAttackFishing(this, gatherObject, item_id, coolTimeObserver);
          break;
        case GatherType.Hunting:
          scheduledState = new StateAttackEnemy(this, gatherObject, item_id, coolTimeObserver);
          break;
      }
    }

    public void ApplyDamage(Enemy attacker, int attack_skill_id)
    {
      // Damage states must run on the client that owns this character, so a remote copy forwards
      // the call to its owner as an RPC.
      if (owner == LocalPlayer.PhotonPlayer)
      {
        OnApplyDamage(attacker.Model.obj_id, attack_skill_id);
      }
      else
      {
        RemoteInvoke("OnApplyDamage", owner, new object[] { attacker.Model.obj_id, attack_skill_id });
      }
    }

    [PunRPC]
    protected void OnApplyDamage(long enemy_obj_id, int attack_skill_id)
    {
      // The enemy is found again by obj_id, which must match at most one enemy for
      // SingleOrDefault. An enemy no longer in the list causes no damage state.
      var attacker = Enemy.Enemies.SingleOrDefault(e => e.Model.obj_id == enemy_obj_id);
      if (attacker != null)
      {
        scheduledState = new StateApplyDamage(this, attacker);
      }
    }

    public IObservable<float> UseItemForFriend(int item_id, Inventory useFrom, Player target)
    {
      // The subject is passed to StateUseItemForFriend, which reports progress through it; the
      // caller only sees its observable side.
      var subject = new Subject<float>();
      scheduledState = new StateUseItemForFriend(this, useFrom, target, item_id, subject);
      return subject.AsObservable();
    }

    protected override void Send(PhotonStream stream, PhotonMessageInfo info)
    {
      // Nothing is written while no tile is known. Otherwise these three values follow the base
      // data in the exact order Receive reads them.
      if (CurrentTile == null)
      {
        return;
      }
      base.Send(stream, info);

      stream.SendNext(IsLeaderPlayer.Value);
      stream.SendNext(Tension.Value);
      stream.SendNext(Stamina.Value);
    }

    protected override void Receive(PhotonStream stream, PhotonMessageInfo info)
    {
      // The tile is captured before base.Receive and compared afterwards, so remote copies appoint
      // leaders and fire CurrentTileChanges only on a real tile change.
      var tempTile = currentTile;
      base.Receive(stream, info);

      IsLeaderPlayer.Value = (bool)stream.ReceiveNext();
      Tension.Value = (int)stream.ReceiveNext();
      Stamina.Value = (int)stream.ReceiveNext();

      if (tempTile != currentTile)
      {
        leaderManager.AppointLeaders();
        currentTileChanges.OnNext(currentTile);
      }
    }

    [PunRPC]
    public void SetLeaderFlag(bool flag)
    {
      // Only the owner may write the flag. The master client forwards the call to the owner, and
      // the owner sets it so that Send spreads the value to every copy; other callers do nothing.
      if (!isMine && PhotonNetwork.isMasterClient)
      {
        RemoteInvoke("SetLeaderFlag", photonView.owner, new object[] { flag });
      }
      else if (isMine)
      {
        IsLeaderPlayer.Value = flag;
      }
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      // Unhooks the static event handler so a destroyed object no longer receives position events.
      PhotonNetwork.OnEventCall -= ReceiveSyncCharacterPosition;

      if (isMine)
      {
        LocalPlayer = null;
      }

      // While the application quits, the table and the destroy event are left alone.
      if (!isQuitting)
      {
        Players.Remove(photonView.ownerId);
        onPlayerDestroy.OnNext(this);
      }
    }
  }
}
