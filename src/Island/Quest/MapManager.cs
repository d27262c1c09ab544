/*
 * Builds and runs a grid of quest map tiles. PreloadResources warms the asset-bundle cache.
 * LoadMaps links the tile models and instantiates one QuestMap per tile code and one nav mesh per
 * path. After that, ShowTile moves the local player between tiles. Every move, whether started by
 * ShowTile or by a map's gateway callback, runs through the ShowMap coroutine: it hides the old
 * map, shows the new one, swaps the nav mesh, places the character, and only then updates
 * currentTile. Item pickups are broadcast as a cached Photon room event and applied when the event
 * comes back through the Awake subscription.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using LitJson;
using Island;
using Island.Model;
using static Island.Model.RoomData;
using Island.Model.Quest;
using Island.Quest;
using Island.UI;
using ExitGames.Client.Photon;
using Detour;
using CielaSpike;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Island.Quest
{
  public class MapManager : MonoBehaviour
  {
    private List<QuestMapTile> tiles;
    private QuestMapTile currentTile;
    /// <summary>
    /// True from the start of a ShowMap move until Semaphore clears it 0.1 s after the swap; any
    /// ShowMap call made meanwhile ends with an error and does nothing.
    /// </summary>
    private bool changing = false;
    private InputManager inputManager;
    private RecastNavMeshQuery navMeshQuery;
    private TrackingCamera trackingCamera;
    
    /// <summary>
    /// Stays false until the first ShowMap run finishes, then is set true at the end of every run;
    /// incoming pickup events wait on it.
    /// </summary>
    public readonly ReactiveProperty<bool> Ready = new ReactiveProperty<bool>(false);
    /// <summary>
    /// Veto hook called with the target tile before a move; returning false cancels the move, and a
    /// null hook lets every move through.
    /// </summary>
    public Func<QuestMapTile, bool> OnBeforeMoveTile = delegate(QuestMapTile tile) { return true; };
    
    private readonly Subject<Unit> onGoal = new Subject<Unit>();
    private readonly Subject<Unit> onStart = new Subject<Unit>();
    private readonly Subject<Unit> onMoved = new Subject<Unit>();
    /// <summary>
    /// Maps gateway ids 1 to 4 to grid directions: 1 is (0,-1), 2 is (1,0), 3 is (0,1) and 4 is
    /// (-1,0).
    /// </summary>
    private readonly Dictionary<int, Vector2> ToNextTileVectors = new Dictionary<int, Vector2> {
      { 1, -Vector2.up },
      { 2, Vector2.right },
      { 3, Vector2.up },
      { 4, -Vector2.right },
    };
    
    public QuestMapTile CurrentTile { get { return currentTile; } }
    public IObservable<Unit> OnGoal { get { return onGoal.AsObservable(); } }
    public IObservable<Unit> OnStart { get { return onStart.AsObservable(); } }
    public IObservable<Unit> OnMoved { get { return onMoved.AsObservable(); } }
    private Dictionary<string, QuestMap> maps = new Dictionary<string, QuestMap>();
    private Dictionary<string, Detour.NavMesh> navMeshes = new Dictionary<string, Detour.NavMesh>();
    /// <summary>
    /// Holds the pickup subscription and every loaded tile; OnDestroy disposes them all together.
    /// </summary>
    private CompositeDisposable disposables = new CompositeDisposable();
    
    public List<QuestMapTile> Tiles { get { return tiles; } }
    
    
    
    /// <summary>
    /// Finds the scene's camera, input and nav mesh query objects, then subscribes to pickup
    /// events, holding them back with DelayUntil until Ready turns true.
    /// </summary>
    void Awake()
    {
      trackingCamera = FindObjectOfType<TrackingCamera>();
      inputManager = FindObjectOfType<InputManager>();
      navMeshQuery = FindObjectOfType<RecastNavMeshQuery>();
      
      // ピックアップ受信
      NetworkManager.StatusErrorIgnored
        .Where(r => r.eventCode == CustomEventCode.PickUpAndRepopItem)
        .DelayUntil(Ready.Where(a => { return a; }))
        .Subscribe(OnPickUpAndRepopItem)
        .AddTo(disposables);
    }
    
    /// <summary>
    /// マップチップをシーン上にインスタンス化しない状態でアセットバンドルにキャッシュさせる。
    /// </summary>
    public static IObservable<string> PreloadResources(StageStart stageStart)
    {
      // Caches map, nav mesh and map-object paths from one bundle, then caches every object that
      // those map-object assets list; emits each cached path except the map-object paths
      // themselves.
      return Observable.Create<string>(observer =>
      {
        var disposables = new CompositeDisposable();
        
        var soPaths = stageStart.MapObjectFilePaths;
        // Single throws unless exactly one loaded bundle's path is a prefix of the first map path;
        // that one bundle serves all the listed paths.
        var bundle = Pool.AssetBundles.Single(a => stageStart.MapPaths.Values.First().IndexOf(a.path) == 0);
        var paths =
          stageStart.MapPaths.Values
            .Concat(stageStart.NavMeshPaths)
            .Concat(soPaths)
            .ToArray();
        // Counts every cached path, map-object ones included; e.g. two map paths, one nav mesh and
        // one map-object path give paths.Length 4, and the fourth arrival starts the second phase.
        var counter = 0;
        
        foreach(var path in paths)
        {
          Debug.Log(path);
        }

        Pool.CancelableCreateTempCacheFromBundle (bundle, paths).Subscribe (
          path =>
          {
            if(!soPaths.Contains(path))
            {
              observer.OnNext(path);
            }
            
            counter++;
            
            if(counter == paths.Length)
            {
              // Second phase: reads the QuestMapObjects assets just cached, takes the distinct
              // object ids, groups them by the single bundle whose path prefixes each id, and
              // caches each group in turn; its completion completes the returned stream.
              Observable
                .Concat (
                soPaths
                  .Select (path2 => Pool.LoadFromBundle<Master.QuestMapObjects>(path2))
                  .SelectMany (m => m.Objects)
                  .Select (o => o.id)
                  .Distinct ()
                  .ToLookup (
                  id => Pool.AssetBundles.Single(ab => id.IndexOf(ab.path) == 0),
                  id => id
                  )
                  .Select (lookup => Pool.CancelableCreateTempCacheFromBundle (lookup.Key, lookup.ToArray ()))
                )
                .Subscribe(observer)
                .AddTo(disposables);
            }
          },
          () =>
          {
            Debug.Log("OnCompleted");
          }
        )
        .AddTo(disposables);
        
        // Disposing the subscription cancels both phases.
        return Disposable.Create(disposables.Dispose);
      });
    }
    
    /// <summary>
    /// アセットバンドルにキャッシュされたマップチップを呼び出し、管理する
    /// </summary>
    public IObservable<Unit> LoadMaps(Island.Model.Quest.StageStart stageStart)
    {
      Debug.Log("MapManager#LoadMaps");
      
      // Tiles join disposables, so OnDestroy disposes them with everything else.
      tiles = stageStart.tile_list;
      
      foreach(var tile in tiles)
      {
        tile.AddTo(disposables);
        tile.Initialize(tiles);
      }
      
      // Linking runs as a second pass, so every tile is already initialized when any tile links to
      // its neighbours.
      foreach(var tile in tiles)
      {
        tile.LinkOtherTiles(tiles);
      }
      
      var navMeshPaths = stageStart.NavMeshPaths;
      var firstNavMeshPath = stageStart.NavMeshPaths.First();
      // The bundle is found from the first nav mesh path (First throws on an empty list) and is
      // reused for the map paths too.
      var assetBundle = Pool.AssetBundles.Single(ab => firstNavMeshPath.IndexOf(ab.path) == 0);
      
      // Emits once, after the nav meshes are built and their temp cache cleared, and after every
      // map object is instantiated.
      return Pool.CreateTempCacheFromBundle(assetBundle, navMeshPaths)
        .SelectMany(_ =>
          Observable.Zip(
            Observable
              .FromAsyncCoroutine<Unit>(observer => InsantiateNavMesh(observer, navMeshPaths))
              .Do(__ => {
                foreach(var path in navMeshPaths)
                {
                  Pool.ClearTempCache(path);
                }
              }),
              
            Pool.CreateTempCacheFromBundle(assetBundle, stageStart.MapPaths.Values.ToArray())
            .SelectMany(__ => Observable.FromCoroutine<Unit>(observer => this.InstantiateMaps(observer, stageStart.MapPaths))),
            
            (d, b) => Unit.Default
          )
        );
    }
    
    /// <summary>
    /// Instantiates each tile code's prefab, attaches a QuestMap wired to OnGatewayEnter and stores
    /// it by tile code, yielding one frame per map to spread the work; maps is only ever added to,
    /// so loading a tile code twice throws.
    /// </summary>
    private IEnumerator InstantiateMaps(IObserver<Unit> observer, Dictionary<string, string> tileCodes)
    {
      Debug.Log("MapManager#InstantiateMaps");
      
      var sw = new System.Diagnostics.Stopwatch();
      
      foreach(var kvp in tileCodes)
      {
        sw.Reset();
        sw.Start();
        
        var go = Instantiate(
          Pool.LoadFromBundle<GameObject>(kvp.Value)
        ) as GameObject;
        
        var map = go.AddComponent<QuestMap>();

        map.OnGatewayEnter += this.OnGatewayEnter;
        maps.Add(kvp.Key, map);
        
        Debug.Log(kvp.Key + ": " + sw.ElapsedMilliseconds);
        
        yield return null;
      }
      
      observer.OnNext(Unit.Default);
      observer.OnCompleted();
    }
    
    /// <summary>
    /// Reads every nav mesh TextAsset on the Unity thread, then after JumpBack deserializes and
    /// reconstitutes the meshes on a background thread, returning to the Unity thread before
    /// signalling; it must run through FromAsyncCoroutine, and duplicate paths throw in
    /// ToDictionary.
    /// </summary>
    private IEnumerator InsantiateNavMesh(IObserver<Unit> observer, IEnumerable<string> navMeshPaths)
    {
      Debug.Log("MapManager#InstantiateNavMesh");
      
      yield return Ninja.JumpToUnity;
      
      var bytes = navMeshPaths.ToDictionary(path => path, path => Pool.LoadFromBundle<TextAsset>(path).bytes);
      yield return Ninja.JumpBack;
      foreach(var path in navMeshPaths)
      {
        var f  = new MemoryStream(bytes[path]);
        var sr = new StreamReader(f);
        var reader = new Recast.Json.JsonTextReader(sr);
        var serializer = new Recast.Json.JsonSerializer();
        var navMesh = serializer.Deserialize<NavMeshSerializer>(reader).Reconstitute();
        navMeshes.Add(path, navMesh);
        f.Dispose();
        sr.Dispose();
      }
      yield return Ninja.JumpToUnity;
      observer.OnNext(Unit.Default);
      observer.OnCompleted();
    }
    
    public IObservable<Unit> ShowTile(int fromGatewayId, QuestMapTile tile, bool immediate)
    {
      return Observable.FromCoroutine<Unit>(observer => ShowMap (observer, fromGatewayId, tile, immediate));
    }
    
    /// <summary>
    /// Reacts only to the local player's character; the neighbour lookup returns null past the map
    /// edge, which ShowMap treats as a start or goal exit.
    /// </summary>
    private void OnGatewayEnter(int gatewayId, GameObject characterGameObject)
    {
      if(characterGameObject.Equals(Player.LocalPlayer.gameObject))
      {
        var tile = this.GetAdjacentTile(currentTile, gatewayId);
        
        this.ShowTile (gatewayId, tile, false)
          .Subscribe (
          _ =>
          {
          }
        );
      }
    }
    
    /// <summary>
    /// Every branch that gets past the lock releases it through Semaphore, and each of them ends by
    /// emitting one value, completing and setting Ready.
    /// </summary>
    private IEnumerator ShowMap(IObserver<Unit> observer, int fromGatewayId, QuestMapTile nextTile, bool immediate)
    {
      if(changing)
      {
        observer.OnError(new Exception("Semaphore"));
        yield break;
      }
      
      changing = true;
      
      if(ObjectBase.TargetObject != null)
      {
        ObjectBase.TargetObject.Untarget();
      }
      
      // No neighbour: fires onStart if the current tile is a start tile, otherwise onGoal if it is
      // a goal tile, and moves nowhere; currentTile must already be set here.
      if(nextTile == null)
      {
        if(currentTile.start_flag != 0)
        {
          onStart.OnNext(Unit.Default);
        }
        else if(currentTile.goal_flag != 0)
        {
          onGoal.OnNext(Unit.Default);
        }
        
        yield return StartCoroutine(Semaphore());
      }
      else if(OnBeforeMoveTile == null || OnBeforeMoveTile(nextTile))
      {
        // Input stays off from here until the move finishes.
        inputManager.UnDelegates();
        
        if(immediate)
        {
          if(CurrentTile != null && fromGatewayId != 0)
          {
            CurrentTile.ActivateGate(fromGatewayId, true);
          }
          
          HideCurrentMap();
          SetupMap(nextTile);
          SetupCharacter(nextTile);
          
          // currentTile is updated only after SetupCharacter, which still needs the previous tile
          // to find the arrival gate.
          currentTile = nextTile;
          
          yield return StartCoroutine(Semaphore());
        }
        else
        {
          if(CurrentTile != null)
          {
            if(fromGatewayId != 0)
            {
              var state = CurrentTile.GatewayStates[fromGatewayId].Value;
              
              CurrentTile.ActivateGate(fromGatewayId, true);
              
              // A gate that had not been activated yet gets an extra one-second wait before the
              // fade.
              if(state == QuestMapTile.GatewayState.Unactivated)
              {
                yield return new WaitForSeconds(1.0f);
              }
            }
            else
            {
              CurrentTile.ActivateGate(fromGatewayId, true);
            }
          }
          
          SoundManager.Instance.PlaySE("Sounds/Quest/SE/33");
          // Non-immediate moves: a 0.3 s fade out, the swap, the 0.1 s Semaphore wait, then a 0.3
          // s fade in.
          yield return StartCoroutine(TransitionManager.Instance.FadeOutAsCoroutine(0.3f));
          
          HideCurrentMap();
          Debug.Log("#1");
          SetupMap(nextTile);
          Debug.Log("#2");
          SetupCharacter(nextTile);
          Debug.Log("#A");
          
          currentTile = nextTile;
          Debug.Log("#B");
          
          yield return StartCoroutine(Semaphore());
          Debug.Log("#C");
          yield return StartCoroutine(TransitionManager.Instance.FadeInAsCoroutine(0.3f));
          Debug.Log("#D");
        }
        
        // The server is told about the move only outside the tutorial.
        if (GameManager.TutorialStateNo == TutorialState.None) {
          QuestAPI.MoveTile(currentTile.x, currentTile.y);
        }
        
        Debug.Log("#E");
        onMoved.OnNext(Unit.Default);
        inputManager.Delegates();
      }
      else
      {
        yield return StartCoroutine(Semaphore());
      }
      
      observer.OnNext(Unit.Default);
      observer.OnCompleted();
      
      Ready.Value = true;
    }
    
    /// <summary>
    /// Ends the lock 0.1 s later, so the next move can start no sooner than that.
    /// </summary>
    private IEnumerator Semaphore()
    {
      yield return new WaitForSeconds(0.1f);
      changing = false;
    }
    
    /// <summary>
    /// Both lookups throw KeyNotFoundException if LoadMaps did not load this tile's map or nav
    /// mesh.
    /// </summary>
    private void SetupMap(QuestMapTile tile)
    {
      Debug.Log("MapManager#SetupMap");
      
      var map = maps[tile.tile_code];
      
      map.Show(tile);
      navMeshQuery.ResetNavMesh(navMeshes[tile.NavMeshPath]);
    }
    
    /// <summary>
    /// Places the local player on the new tile; it must run before currentTile changes.
    /// </summary>
    private void SetupCharacter(QuestMapTile tile)
    {
      var map = maps[tile.tile_code];
      var adjacentTiles = GetAdjacentTiles(tile);
      
      Player.LocalPlayer.CurrentTile = tile;
      
      // First placement: uses the first gate (gate id is the MapType index + 1, nonzero entries
      // only) that has no neighbour tile, with a slot index equal to this player's rank among the
      // room's user ids sorted ascending, or 0 offline; e.g. ids 42, 7, 19 sort to 7, 19, 42, so
      // user 19 gets index 1.
      if(currentTile == null)
      {
        for(var i = 0; i < tile.MapType.Length; i++)
        {
          if(tile.MapType[i] == 0)
          {
            continue;
          }
          
          // gateId
          var j = i + 1;
          
          if(!adjacentTiles.ContainsKey(j))
          {
            var index = PhotonNetwork.offlineMode ? 0 : GlobalObject.Instance.CurrentRoomData.user_list.Select(user => user.user_id).OrderBy(user_id => user_id).ToList().IndexOf((int)Player.LocalPlayer.PhotonPlayer.customProperties["user_id"]);
            map.PutCharacterAtGateway(Player.LocalPlayer, j, index);
            trackingCamera.ResetCameraRotation(true);
            
            return;
          }
        }
        
        // If every gate has a neighbour, falls back to the first existing gate with no slot index;
        // First throws if MapType is all zeros.
        Debug.Log("適当なゲートに配置");
        var gateId = tile.MapType.Select((value, index) => new { gatewayId = index + 1, value = value }).Where(anon => anon.value != 0).First().gatewayId;
        map.PutCharacterAtGateway(Player.LocalPlayer, gateId);
        trackingCamera.ResetCameraRotation(true);
      }
      else if(currentTile != null)
      {
        // Later moves: the arrival gate is the one whose neighbour is the tile just left; gateId
        // stays 0 if none matches.
        var gateId = 0;
        
        foreach(var gatewayId in adjacentTiles.Keys)
        {
          var adjacentTile = adjacentTiles[gatewayId];
          
          if(adjacentTile.X == currentTile.X && adjacentTile.Y == currentTile.Y)
          {
            gateId = gatewayId;
            break;
          }
        }
        
        map.PutCharacterAtGateway(Player.LocalPlayer, gateId);
        trackingCamera.ResetCameraRotation(true);
        
        Debug.Log(string.Format("X: {0}, Y: {1}", tile.X, tile.Y));
      }
      else
      {
        Debug.LogError("移動できませんでした");
      }
    }
    
    /// <summary>
    /// Maps each existing gate id to the tile beyond it, leaving out gates that lead off the grid.
    /// </summary>
    private Dictionary<int, QuestMapTile> GetAdjacentTiles(QuestMapTile originTile)
    {
      var tiles = new Dictionary<int, QuestMapTile>();
      
      for(var i = 0; i < originTile.MapType.Length; i++)
      {
        if(originTile.MapType[i] == 0)
        {
          continue;
        }
        
        // gateId
        var j = i + 1;
        var tile = GetAdjacentTile(originTile, j);
        
        if(tile != null)
        {
          tiles.Add(j, tile);
        }
      }
      
      return tiles;
    }
    
    /// <summary>
    /// Null when no tile sits at the gate's neighbouring coordinates; SingleOrDefault throws
    /// InvalidOperationException if two tiles share them.
    /// </summary>
    private QuestMapTile GetAdjacentTile(QuestMapTile originTile, int gatewayId)
    {
      var xy = originTile.GetAdjacentTileXY(gatewayId);
      
      return tiles.SingleOrDefault(t => t.X == xy.X && t.Y == xy.Y);
    }
    
    private void HideCurrentMap()
    {
      if(currentTile == null)
      {
        return;
      }
      
      var map = maps[currentTile.tile_code];
      
      map.Hide();
    }
    
    /// <summary>
    /// Redraws only when the target is the tile on screen.
    /// </summary>
    private void ReShowMap(QuestMapTile targetTile)
    {
      if(targetTile == currentTile)
      {
        var map = maps[targetTile.tile_code];
        
        map.Show(targetTile);
      }
    }
    
    /// <summary>
    /// Follows the same null and duplicate rules as GetAdjacentTile.
    /// </summary>
    public QuestMapTile GetTile(int X, int Y)
    {
      return tiles.SingleOrDefault(t => t.X == X && t.Y == Y);
    }
    
    public QuestMap GetQuestMap(QuestMapTile tile)
    {
      return maps[tile.tile_code];
    }
    
    /// <summary>
    /// fromサーバー
    /// </summary>
    public void RemoveDropItem(QuestMapTile tile, QuestItemModel item)
    {
      // The model always changes; the scene is redrawn only when the tile is on screen.
      tile.PickUpItem(item);
      
      if(tile == currentTile)
      {
        var map = maps[tile.tile_code];
        map.PutItems(tile);
      }
    }
    
    /// <summary>
    /// to サーバー
    /// </summary>
    public void PickUpAndRepopItem(QuestMapTile tile, QuestItemModel item, QuestRepopItemModel repop)
    {
      Debug.Log("PickUpAndRepopItem");
      
      // These keys must match those read in OnPickUpAndRepopItem; a missing repop is sent as null.
      var eventContent = new Hashtable {
        { "tile_X", tile.X },
        { "tile_Y", tile.Y },
        { "pickUp", item.ToHash() },
        { "repop", repop == null ? null : repop.ToHash() },
      };
      
      // Sent to all receivers, the sender included, and kept in the room cache; this client
      // applies the change only when the event comes back, and players who join later get it
      // replayed.
      NetworkManager.RaiseEvent(
        CustomEventCode.PickUpAndRepopItem,
        eventContent,
        sendReliable: true,
        options: new RaiseEventOptions {
          Receivers = ExitGames.Client.Photon.Lite.ReceiverGroup.All,
          CachingOption = ExitGames.Client.Photon.Lite.EventCaching.AddToRoomCacheGlobal
        }
      );
    }
    
    /// <summary>
    /// fromサーバー
    /// </summary>
    private void OnPickUpAndRepopItem(ReceiveRaiseEventParam param)
    {
      Debug.Log("OnPickUpAndRepopItem");
      
      // Rebuilds the models from the event hash; the pickup-tile lookup sits outside the try, so a
      // duplicate-coordinate error there is not caught.
      var hash = param.GetHash();
      var pickUp = new QuestItemModel((Hashtable)hash["pickUp"]);
      var repop  = (hash["repop"] == null ? null : new QuestRepopItemModel((Hashtable)hash["repop"]));
      var tile   = GetTile((int)hash["tile_X"], (int)hash["tile_Y"]);
      
      try
      {
        RemoveDropItem(tile, pickUp);
        
        // The repop tile may differ from the pickup tile, so it is redrawn separately when it is
        // on screen.
        if(repop != null)
        {
          // 再配置
          var repopTile = GetTile(repop.TileX, repop.TileY);
          repopTile.RepopItem(repop);
          
          if(repopTile == currentTile)
          {
            var map = maps[repopTile.tile_code];
            map.PutItems(repopTile);
          }
        }
      }
      catch(InvalidOperationException)
      {
        // An InvalidOperationException raised inside the try, such as two tiles at the repop
        // coordinates, shows a queued error popup instead of propagating.
        ErrorPopup.Create()
          .SetTitle("エラー")
          .SetText("同じ座標にアイテムが２つ以上あるため処理が継続できません")
          .PushTo(queuing: true);
      }
    }
    
    public void PutDroppedItem (QuestMapTile tile, DropItemModel model)
    {
      // Unlike the QuestItemModel overload, dropped items are redrawn whether or not the tile is
      // on screen.
      tile.AddDroppedItem (model);
      
      var map = maps [tile.tile_code];
      map.PutDroppedItems (tile);
    }
    
    public void RemoveDropItem (QuestMapTile tile, DropItemModel model)
    {
      tile.RemoveDroppedItem (model);
      
      var map = maps [tile.tile_code];
      map.PutDroppedItems (tile);
    }
    
    void OnDestroy()
    {
      // Disposes the pickup subscription and every tile; with OnBeforeMoveTile set to null, a
      // later ShowMap lets any move through.
      disposables.Dispose();
      
      OnBeforeMoveTile = null;
    }
  }
}
