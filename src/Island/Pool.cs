/*
 * Loads Unity assets by path into two string-keyed caches: a common one that nothing here removes
 * entries from, and a temporary one that is cleared on request. The caches are filled either
 * synchronously from Resources or by downloading an asset bundle through WWW's disk cache.
 * Synchronous lookups only read the caches, so bundle assets must first be cached through one of
 * the Create…FromBundle methods, each of which runs the private download coroutine. That coroutine
 * lets one download per bundle run at a time, keeps one loaded bundle per model and counts its
 * users, so the bundle is unloaded once every user has called its release callback.
 */
using System.Linq;
using UniRx;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using Island.Model;

namespace Island {
  /// <summary>
  /// アイランドプールを制御するクラス.
  /// アイランドプールにある必要な情報を読み込んでおき出力します.
  /// </summary>
  public class Pool {
    public static readonly bool UseAssetBundle = false;
    /// <summary>
    /// Registered bundle models; an asset path picks its bundle by having the model's path as a
    /// prefix, e.g. model path "chara/" matches "chara/hero" because IndexOf returns 0.
    /// </summary>
    public static List<Island.Model.AssetBundle> AssetBundles = new List<Island.Model.AssetBundle>();
    /// <summary>
    /// Per-bundle asset lists, matched to a bundle model by name, that list what
    /// CreateCommonCacheFromBundle loads.
    /// </summary>
    public static List<AssetPathInfo> AssetPathInfos = new List<AssetPathInfo>();
    private static Dictionary<string, UnityEngine.AssetBundle> tempAssetBundles = new Dictionary<string, UnityEngine.AssetBundle>();
    /// <summary>
    /// Bundles whose download is in progress; any other download of the same bundle polls each
    /// frame until its entry is removed.
    /// </summary>
    private static List<Island.Model.AssetBundle> loadingAssetBundles = new List<Island.Model.AssetBundle>();
    /// <summary>
    /// Loaded Unity bundles keyed by model; an entry is added after a successful download and
    /// removed only when the bundle is unloaded.
    /// </summary>
    private static Dictionary<Island.Model.AssetBundle, UnityEngine.AssetBundle> loadedAssetBundle = new Dictionary<Island.Model.AssetBundle, UnityEngine.AssetBundle>();
    /// <summary>
    /// Temp cache keys that survive the next ClearTempCacheAll; the list is emptied by that call,
    /// so a retain lasts for one clear.
    /// </summary>
    private static List<string> retains = new List<string>();
    /// <summary>
    /// Use count per bundle: each completed download request adds one and each call of the release
    /// callback subtracts one before the unload check.
    /// </summary>
    private static Dictionary<Island.Model.AssetBundle, int> usingAssetBundle = new Dictionary<Island.Model.AssetBundle, int>();

    // キャッシュされたデータ
    public static Dictionary<string, UnityEngine.Object> commonCache = new Dictionary<string, UnityEngine.Object>();
    /// <summary>
    /// Emptied by ClearTempCacheAll (except retained keys) or per key by ClearTempCache.
    /// </summary>
    private static Dictionary<string, UnityEngine.Object> tempCache = new Dictionary<string, UnityEngine.Object>();

    /// <summary>
    /// Only paths that are already in tempCache and not yet retained are added; any other path is
    /// ignored.
    /// </summary>
    public static void RetainTempCaches(IEnumerable<string> paths) {
      retains.AddRange(paths.Where(path => tempCache.ContainsKey(path) && !retains.Contains(path)));
    }

    /// <summary>
    /// アセットを取得する
    /// </summary>
    public static T LoadFromBundle<T>(string path) where T : UnityEngine.Object {
      // Looks in commonCache before tempCache; a cached object of a different type makes the cast
      // throw.
      if(commonCache.ContainsKey(path)) {
        return (T)commonCache[path];
      }
      if(tempCache.ContainsKey(path)) {
        return (T)tempCache[path];
      }
      // Bundle assets cannot be loaded here, so an uncached path always ends in this exception.
      throw new Exception("AssetBundleは同期的に読めません。予めキャッシュしてください。" + path);
    }

    public static IObservable<T> LoadFromBundleAsync<T>(string path) where T : UnityEngine.Object {
      if(commonCache.ContainsKey(path)) {
        // Cache hits are returned as an observable that yields the object at once, without
        // touching any bundle.
        return Observable.Return((T)commonCache[path]);
      }
      if(tempCache.ContainsKey(path)) {
        return Observable.Return((T)tempCache[path]);
      }

      // assetbundleの制限をかけるため、手動でバンドルを選ばせる
      var assetBundleModel = AssetBundles.Single(m => path.IndexOf(m.path) == 0);
      // After the bundle load completes, the object is read back from tempCache, where
      // LoadFromAssetBundle has just stored it.
      return CreateTempCacheFromBundle(assetBundleModel, path)
        .Select(_ => (T)tempCache[path]);
    }

    /// <summary>
    /// AssetBundles に 登録されているか
    /// </summary>
    public static Island.Model.AssetBundle CheckAssetBundles(string path) {
      // Returns null when no registered bundle path is a prefix of the asset path; SingleOrDefault
      // still throws when two or more match.
      return AssetBundles.SingleOrDefault(m => path.IndexOf(m.path) == 0);
    }

    /// <summary>
    /// アセットを取得する
    /// </summary>
    public static T Load<T>(string path) where T : UnityEngine.Object {
      if(commonCache.ContainsKey(path)) {
        return (T)commonCache[path];
      }
      if(tempCache.ContainsKey(path)) {
        return (T)tempCache[path];
      }

      // Only reached on a miss in both caches; the result goes into tempCache as Resources.Load
      // returned it, so later calls with this path return that stored value without loading again.
      var obj = Resources.Load<T>(path);
      tempCache.Add(path, obj);
      return obj;
    }

    // AssetBundle をダウンロードする
    private static IEnumerator DownloadAssetBundle(IObserver<float> observer, CancellationToken cancelToken, Island.Model.AssetBundle asset, Action<UnityEngine.AssetBundle, Action<bool>> onComplete, ThreadPriority priority = ThreadPriority.Normal) {
      // AssetBundle とアプリのバージョン差異チェック
      if(asset.app_version != "1.1.0") {
        // On a version mismatch both versions are logged and the observer gets an error, before
        // anything is downloaded or counted.
        Debug.Log("Asset App Version: " + asset.app_version);
        Debug.Log("App Version: 1.1.0");
        observer.OnError(new Exception("アプリとデータのバージョンが一致しません"));
        yield break;
      }

      // Waits while another coroutine downloads the same bundle; if cancelled here it exits
      // without sending OnError or OnCompleted.
      while(loadingAssetBundles.Contains(asset)) {
        yield return null;
        if(cancelToken.IsCancellationRequested) {
          yield break;
        }
      }

      // 読み込み済みの場合
      if(loadedAssetBundle.ContainsKey(asset)) {
        // Already loaded: counts one more user, reports full progress, then hands over the bundle
        // and a release callback.
        if(!usingAssetBundle.ContainsKey(asset)) {
          usingAssetBundle.Add(asset, 0);
        }
        usingAssetBundle[asset]++;
        observer.OnNext(1.0f);
        // The release callback decrements the count and tries an unload. E.g. with two users the
        // count goes 2→1 with the bundle kept, then 1→0 and it is unloaded.
        onComplete(loadedAssetBundle[asset], unloadAllLoadedObjects => {
          usingAssetBundle[asset]--;
          UnloadAssetBundle(asset, unloadAllLoadedObjects);
        });
        observer.OnCompleted();
        yield break;
      } else {
        // Added before waiting for Caching, so waiters above also block while the cache gets ready.
        loadingAssetBundles.Add(asset);
        // キャッシュがまだ準備できていない
        while(!Caching.ready || !Caching.enabled) {
          // A cancel while waiting removes the loading entry, so waiters for the same bundle can
          // continue.
          yield return null;
          if(cancelToken.IsCancellationRequested) {
            loadingAssetBundles.Remove(asset);
            yield break;
          }
        }

        // The bundle's version number is passed with the URL, so a cached copy with a different
        // version is not reused.
        var www = WWW.LoadFromCacheOrDownload(asset.url, asset.version);
        www.threadPriority = priority;

        // 回線の接続が切れた場合
        var disconnect = false;
        // Reports progress each frame. A cancel disposes the request, and loss of network
        // reachability leaves the loop with the disconnect flag set.
        while(!www.isDone) {
          observer.OnNext(www.progress);
          yield return null;
          if(cancelToken.IsCancellationRequested) {
            loadingAssetBundles.Remove(asset);
            www.Dispose();
            www = null;
            yield break;
          }
          if(Application.internetReachability == NetworkReachability.NotReachable) {
            disconnect = true;
            break;
          }
        }

        // Removed before the result is checked, so waiting coroutines resume on both error and
        // success; after an error they start their own download.
        loadingAssetBundles.Remove(asset);

        // エラー
        if(!string.IsNullOrEmpty(www.error) || disconnect) {
          // The error text is copied before Dispose because the request is released right after.
          string error = www.error;
          www.Dispose();
          www = null;
          if(!disconnect) {
            Debug.Log(error);
            Debug.Log("--------------------------");
            Debug.Log(string.Format("The asset bundle '{0}' could not be loaded because it references scripts that are not compatible with the currently loaded ones. Rebuild the AssetBundle to fix this error.", asset.url));
            // When the error equals the script-incompatibility message for this URL, an extra
            // request for the same URL and version is issued and awaited before the error is
            // reported.
            if(error == string.Format("The asset bundle '{0}' could not be loaded because it references scripts that are not compatible with the currently loaded ones. Rebuild the AssetBundle to fix this error.", asset.url)) {
              // cache情報が壊れている場合は削除する
              WWW cached = WWW.LoadFromCacheOrDownload(asset.url, asset.version, 123);
              yield return cached;
              Debug.Log("Deleted: " + cached.error);
            }
            observer.OnError(new Exception(error));
          } else {
            // A lost connection is reported as the message "disconnect", whatever the request's
            // own error was.
            observer.OnError(new Exception("disconnect"));
          }
          yield break;
        } else {
          // The bundle is taken from the request before Dispose releases it.
          var bundle = www.assetBundle;
          www.Dispose();
          www = null;

          loadedAssetBundle.Add(asset, bundle);
          if(!usingAssetBundle.ContainsKey(asset)) {
            usingAssetBundle.Add(asset, 0);
          }
          usingAssetBundle[asset]++;

          // ゲーム停止した際のエラー回避のためにちょっと待たせる
          yield return null;
          
          // Gets the same release callback as the already-loaded path, so both paths count users
          // the same way.
          onComplete(
            loadedAssetBundle[asset],
            unloadAllLoadedObjects => {
              usingAssetBundle[asset]--;
              UnloadAssetBundle(asset, unloadAllLoadedObjects);
            });
          observer.OnCompleted();
        }
      }
    }

    /// <summary>
    /// Public coroutine form: a Subject forwards progress and errors to the callbacks, cancellation
    /// is never requested, and success is signalled only through onComplete; the caller must run
    /// the returned IEnumerator as a coroutine.
    /// </summary>
    public static IEnumerator DownloadAssetBundle(Island.Model.AssetBundle asset, Action<float> onProgress, Action<Exception> onError, Action<UnityEngine.AssetBundle, Action<bool>> onComplete, ThreadPriority priority = ThreadPriority.Normal) {
      var subject = new Subject<float>();
      subject.Subscribe(onProgress, onError);
      return DownloadAssetBundle(subject, CancellationToken.Empty, asset, onComplete, priority);
    }

    #region 新系統
    /// <summary>
    /// Caches every asset listed for this bundle's name into commonCache; Single throws when
    /// AssetPathInfos has no entry, or more than one, with that name.
    /// </summary>
    public static IObservable<Unit> CreateCommonCacheFromBundle(Island.Model.AssetBundle model) {
      return CreateCacheFromBundle(commonCache,
                                   model,
                                   AssetPathInfos
                                   .Single(info => info.name == model.name)
                                   .assets
                                   .ToArray());
    }
    public static IEnumerator CreateCommonCacheFromBundleCoroutine(Island.Model.AssetBundle model) {
      return CreateCacheFromBundleCoroutine(commonCache,
                                            model,
                                            AssetPathInfos
                                            .Single(info => info.name == model.name)
                                            .assets
                                            .ToArray());
    }
    /// <summary>
    /// Caches the given bundle paths into tempCache.
    /// </summary>
    public static IObservable<Unit> CreateTempCacheFromBundle(Island.Model.AssetBundle model, params string[] paths) {
      return CreateCacheFromBundle(tempCache, model, paths);
    }
    /// <summary>
    /// The cancelable variants emit each requested path, then complete; disposing the subscription
    /// stops the download.
    /// </summary>
    public static IObservable<string> CancelableCreateCommonCacheFromBundle(Island.Model.AssetBundle model, params string[] paths) {
      return CancelableCreateCacheFromBundle(commonCache, model, paths);
    }
    public static IObservable<string> CancelableCreateTempCacheFromBundle(Island.Model.AssetBundle model, params string[] paths) {
      return CancelableCreateCacheFromBundle(tempCache, model, paths);
    }
    public static IEnumerator CreateTempCacheFromBundleCoroutine(Island.Model.AssetBundle model, params string[] paths) {
      return CreateCacheFromBundleCoroutine(tempCache, model, paths);
    }

    /// <summary>
    /// The Resources variants load synchronously when called, so a missing asset throws before any
    /// observable is returned.
    /// </summary>
    public static IObservable<Unit> CreateCommonCacheFromResources(params string[] paths) {
      return CreateCacheFromResources(commonCache, paths);
    }
    public static IEnumerator CreateCommonCacheFromResourcesCoroutine(params string[] paths) {
      return CreateCacheFromResourcesCoroutine(commonCache, paths);
    }
    public static IObservable<Unit> CreateTempCacheFromResources(params string[] paths) {
      return CreateCacheFromResources(tempCache, paths);
    }
    public static IEnumerator CreateTempCacheFromResourcesCoroutine(params string[] paths) {
      return CreateCacheFromResourcesCoroutine(tempCache, paths);
    }

    public static void ClearTempCacheAll() {
      // Every temp key not in retains is removed.
      string[] keys = tempCache.Keys.Except(retains).ToArray();
      for(int i = 0; i < keys.Length; i++) {
        tempCache.Remove(keys[i]);
      }
      foreach(string retainKey in retains) {
        Debug.Log("Retain cache: " + retainKey);
      }
      retains.Clear();
      // The AsyncOperation from UnloadUnusedAssets is not awaited here.
      Resources.UnloadUnusedAssets();  // 使ってないアセットをアンロード.
    }
    public static void ClearTempCache(string path) {
      Debug.Log(string.Format("Pool.ClearTempCache({0})", path));
      // Unknown paths do nothing.
      if(tempCache.ContainsKey(path)) {
        var obj = tempCache[path];
        tempCache.Remove(path);
        // Objects of these three types are only dropped from the cache; every other object is also
        // passed to Resources.UnloadAsset.
        if(obj is GameObject
           || obj is Component
           || obj is ScriptableObject
           ) {
        }
        else {
          Resources.UnloadAsset(obj);
        }
        obj = null;
      }
    }
    // キャッシュを使わないやつ
    public static IObservable<Unit> UnloadUnusedAssets() {
      // Emits one Unit after Resources.UnloadUnusedAssets has finished, then completes.
      return Observable.FromCoroutine<Unit>(observer => UnloadUnusedAssets(observer));
    }

    public static void UnloadAllAssetBundles() {
      foreach(var asset in loadedAssetBundle) {
        // Unload(true) also unloads objects loaded from the bundle; cache entries pointing to them
        // are not removed here.
        asset.Value.Unload(true);
      }
      // All bookkeeping is reset, including use counts and in-progress entries.
      loadingAssetBundles.Clear();
      usingAssetBundle.Clear();
      loadedAssetBundle.Clear();
    }
    #endregion
    #region private
    // キャッシュを使わないやつ
    private static IEnumerator UnloadUnusedAssets(IObserver<Unit> observer) {
      yield return Resources.UnloadUnusedAssets();
      observer.OnNext(Unit.Default);
      observer.OnCompleted();
    }

    private static void UnloadAssetBundle(Island.Model.AssetBundle model, bool unloadAllLoadedObjects) {
      if(!loadedAssetBundle.ContainsKey(model)) {
        return; // unload below don't because reuired loadedAssetBundle[model]
      }
      // Unloads only when no user remains; with a count above zero the bundle stays loaded and
      // keeps its entry.
      if(usingAssetBundle[model] == 0) {
        Debug.Log(string.Format("UnloadAssetBundle({0}, {1})", model.path, unloadAllLoadedObjects));
        loadedAssetBundle[model].Unload(unloadAllLoadedObjects);
        loadedAssetBundle.Remove(model);
      }
    }

    private static IObservable<Unit> CreateCacheFromBundle(Dictionary<string, UnityEngine.Object> cache, Island.Model.AssetBundle model, params string[] paths) {
      // Paths already in the target cache are skipped.
      IEnumerable<string> caches = paths.Where(path => !cache.ContainsKey(path));
      if(caches.Count() == 0) {
        // When every path is cached, the observable yields one Unit at once and no bundle is
        // loaded.
        return Observable.Return(Unit.Default);
      }
      return Observable.Create<Unit>(
        observer => {
          var disposer = new CompositeDisposable();
          // Each subscription starts its own download coroutine; disposing the subscription stops
          // it through the cancellation token.
          Observable.FromCoroutine<float>((o, cancel) => DownloadAssetBundle(o, cancel, model, (bundle, unload) => {
            // Loads the missing paths into the cache, then signals completion before releasing the
            // bundle.
            LoadFromAssetBundle(cache, model, bundle, paths);
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
            // Releasing with false lets the bundle unload once no one else uses it, while objects
            // already cached from it stay loaded.
            unload(false);
          }, ThreadPriority.Normal))
            .Subscribe(progress => {}, observer.OnError)
            .AddTo(disposer);
          // Progress values are ignored; only errors from the download reach the observer.
          return Disposable.Create(disposer.Dispose);
        }
      );
    }
    private static IObservable<string> CancelableCreateCacheFromBundle(Dictionary<string, UnityEngine.Object> cache, Island.Model.AssetBundle model, params string[] paths) {
      IEnumerable<string> caches = paths.Where(path => !cache.ContainsKey(path));
      if(caches.Count() == 0) {
        // All paths already cached: each one is emitted at once.
        return paths.ToObservable();
      }
      return Observable.Create<string>(
        observer => {
          var disposer = new CompositeDisposable();
          Observable.FromCoroutine<float>((o, cancel) => DownloadAssetBundle(o, cancel, model, (bundle, unload) => {
            LoadFromAssetBundle(cache, model, bundle, paths);
            // Emits every requested path, including ones cached before this call.
            foreach(string found in paths) {
              observer.OnNext(found);
            }
            observer.OnCompleted();
            unload(false);
          }, ThreadPriority.Normal))
            .Subscribe(progress => {}, observer.OnError)
            .AddTo(disposer);
          return Disposable.Create(disposer.Dispose);
        }
      );
    }

    private static IEnumerator CreateCacheFromBundleCoroutine(Dictionary<string, UnityEngine.Object> cache, Island.Model.AssetBundle model, params string[] paths) {
      var hasLoadedModel = false;
      Exception error = null;
      // The subscription is never disposed, so stopping this coroutine does not stop the download.
      CreateCacheFromBundle(cache, model, paths).Subscribe(
        _ => {},
        (e) => { error = e; },
        () => { hasLoadedModel = true; }
      );
      while(!hasLoadedModel && error == null) {
        yield return null;
      }
      if(error != null) {
        // A download or load error is rethrown inside the coroutine, after the frame in which it
        // arrived.
        throw error;
      }
    }

    private static IObservable<Unit> CreateCacheFromResources(Dictionary<string, UnityEngine.Object> cache, params string[] paths) {
      // Loading happens here at call time, not on subscription.
      LoadFromResources(cache, paths);
      return Observable.Return(Unit.Default);
    }

    private static IEnumerator CreateCacheFromResourcesCoroutine(Dictionary<string, UnityEngine.Object> cache, params string[] paths) {
      var hasLoadedModel = false;
      CreateCacheFromResources(cache, paths)
        .Subscribe(
          _ => {},
          (e) => { throw e; },
          () => { hasLoadedModel = true; }
        );
      // Polls once per frame until the returned observable completes.
      while(!hasLoadedModel) {
        yield return null;
      }
    }

    private static void LoadFromAssetBundle(Dictionary<string, UnityEngine.Object> cache, Island.Model.AssetBundle model, UnityEngine.AssetBundle bundle, string[] paths) {
      // Only paths not yet cached are loaded; the bundle is asked for each one as a plain
      // UnityEngine.Object.
      foreach(string path in paths.Where(path => !cache.ContainsKey(path))) {
        var obj = bundle.Load(path, typeof(UnityEngine.Object));
        if(obj == null) {
          // On a missing asset, paths loaded earlier in this loop stay cached and the rest are not
          // tried.
          throw new Exception(string.Format("Asset bundle {0} do not have {1}",
                                            model.name,
                                            path));
        }
        cache.Add(path, obj);
      }
    }
    private static void LoadFromResources(Dictionary<string, UnityEngine.Object> cache, string[] paths) {
      foreach(string path in paths.Where(path => !cache.ContainsKey(path))) {
        // Same rule as the bundle loader: a null from Resources.Load throws, and paths loaded
        // before it stay cached.
        var obj = Resources.Load(path);
        if(obj == null) {
          throw new Exception(string.Format("Does not exist {0}",
                                            path));
        }
        cache.Add(path, obj);
      }
    }
    #endregion
  }
}
