/*
 * Controls the player character on the camp map through queued tasks. Create instantiates the
 * shared character prefab with this component. Awake adds an empty MeshRenderer when none exists,
 * and Start places the character on a random free cell, queues wandering, resting and farm work,
 * and subscribes to grid build and combine events. Each event queues a task beside the facility,
 * and the matching end event removes it; a build end also triggers a celebration if the player
 * stands beside the site. Visibility callbacks drive a chase: while the character is off camera,
 * camera drags make it run back into view.
 */
using UnityEngine;

using UniRx;
using System.Linq;

using System;
using Island.Task;

namespace Island.Base
{
    /**
     * BaseMapに表示されるPlayerキャラクタ
     */
    public class CampPlayer : CampCharacter
    {
        /// <summary>
        /// Clips for PlayRandomMotion; one index is picked uniformly per selection.
        /// </summary>
        protected readonly string[] randomAnimations = new string[]{"100331_Handwave", "Surprise", "100631_Question", "100731_Nod"};

        public CampPlayer() {}
        
        public static CampPlayer Create()
        {
            //transformは指定しない
            GameObject playerPreview = Pool.Load<GameObject>("Prefabs/Base/Character");
            var myGameObject = UnityEngine.Object.Instantiate(playerPreview) as GameObject;

            //CampPlayerのプロパティを作る
            var player = myGameObject.AddComponent<CampPlayer>();
            return player;
        }
        
        /// <summary>
        /// Fed by Unity's visibility callbacks below and disposed together with the component.
        /// </summary>
        protected Subject<Unit> onBecameInvisible  = new Subject<Unit>();
        protected Subject<Unit> onBecameVisible = new Subject<Unit>();

        protected override void Awake()
        {
            base.Awake();
            // Unity sends OnBecameVisible and OnBecameInvisible only to objects with a Renderer;
            // an empty, shadowless MeshRenderer supplies one without drawing anything.
            if( renderer == null )
            {
                MeshRenderer mr = myGameObject.AddComponent<MeshRenderer>();
                mr.materials = new Material[0];
                mr.castShadows = false;
                mr.receiveShadows = false;
            }
            
            disposables.Add(onBecameInvisible);
            disposables.Add(onBecameVisible);
        }
        
        protected void Start()
        {
            var cell = grid.Cells.SelectMany(cells => cells).Where(cell => cell.Content == null).Shuffle().FirstOrDefault();
            if (cell != null)
            {
                cachedTransform.position = cell.GetPosition();
            }

            // In this tutorial state the random cell is overridden by the world origin.
            if (GameManager.TutorialStateNo == TutorialState.BaseCampKoya1)
            {
                cachedTransform.position = new Vector3(0, 0, 0);
            }
            WalkAround();
            Rest();
            // In the chase chain below, each drag followed by one second of quiet while off camera
            // queues RunToInsight. Becoming visible ends the round, and Repeat resubscribes to
            // wait for the next time the character leaves view.
            CultivateFarm();
            
            // カメラから外れる度に、カメラ視界へ向かって走る
            onBecameInvisible.
                Where(_ => BaseCamera.Instance != null).
                SelectMany(_ => BaseCamera.Instance.OnDrag).
                Throttle(TimeSpan.FromSeconds(1)). // ドラッグ操作開始直後は避ける
                TakeUntil(onBecameVisible). // カメラ視界に見えたらやる事無し！
                Repeat(). // もういっちょ（scrollの度に）
                Subscribe(_ => RunToInsight()).AddTo(disposables);
            
            // 建造 or 改築の開始
            grid.OnBuildStart.Subscribe(Construction).AddTo(disposables);
            // 増産または、加工 の開始
            grid.OnCombineStart.Subscribe(WaitForCombineFinish).AddTo(disposables);
        }
        
        /// <summary>
        /// 増産または、加工待機中
        /// </summary>
        protected void WaitForCombineFinish(GridContent content)
        {
            // Runs to a random cell adjacent to the facility and faces it. By the parity of the
            // current second, the character then either sits, waits six seconds and plays the
            // closing clip, or nods twice.
            var task = new ActionTask(() => {
                var dest = content.GetDelegateCells(1).Shuffle().FirstOrDefault();
                if (dest != null)
                {
                    if (System.DateTime.Now.Second % 2 == 0)
                    {
                        return RunAlongPath(dest.GetPosition()).Do(_ => {
                        // 施設に合わせた場所の調整
                            LookAt(content.Transform.position);
                        }).SelectMany(__ => Animate(new string[]{"100933_SitHuggingKnee", "100934_SitHuggingKnee"}, false))
                        .Delay(TimeSpan.FromSeconds(6))
                        
                        .SelectMany(_ => Animate("100935_SitHuggingKnee", true))
                        ;//寝とる
                    }
                    else
                    {
                        return RunAlongPath(dest.GetPosition()).Do(_ => {
                        // 施設に合わせた場所の調整
                            LookAt(content.Transform.position);
                        }).SelectMany(__ => Animate(new string[]{"100731_Nod", "100731_Nod"}, true));//二回うなずく
                    }
                }
                else //フォールバック
                {
                    // A facility with no adjacent cell yields a task that completes at once.
                    return Observable.Return(Unit.Default);
                }
            });
            // The tag includes the content's hash code, so each facility gets its own waiting
            // task.
            task.SetIsReusable(true).SetTag("WaitForCombineFinish" + content.GetHashCode()).AddTo(taskManager);

            // 完了を見届けた時にしっかり抹殺
            grid.OnCombineEnd.Where(c => c == content).Where(c => ! (c as AbstractGridContentConvert).IsRunning.Value).Subscribe(_ => {
                // Removed only on a combine end for this content whose IsRunning is already false;
                // the subscription stays in disposables until the player is destroyed.
                taskManager.RemoveTask(task);
            }).AddTo(disposables);
        }
        
        /// <summary>
        /// 建造中
        /// </summary>
        protected void Construction(GridContent content)
        {
            // Runs beside the site, faces it with the hammer out, starts the construction clip
            // without waiting on it, ends after a fixed five seconds, and then puts the hammer
            // away.
            var task = new ActionTask(() => {
                var dest = content.GetDelegateCells(1).Shuffle().FirstOrDefault();
                if (dest != null)
                {
                    return RunAlongPath(dest.GetPosition()).Do(_ => {
                        // 施設に合わせた場所の調整
                        LookAt(content.Transform.position);
                        Hold(Character.Item.Hammer);
                    }).SelectMany(__  => {
                        Animate(new string[]{"201432_Construction"} , false);
                        return Observable.Timer(TimeSpan.FromSeconds(5)).Select(___ => Unit.Default);
                    }).Do(_ => UnHold());
                }
                else //フォールバック
                {
                    return Observable.Return(Unit.Default);
                }
            });
            // The stopper puts the hammer away when the task is cut off before its final Do.
            task.
            SetCanInterruptAll(true) 
            .SetStopper(() => UnHold()) //強制キャンセル用に終わったらハンマーを消す
            .SetIsReusable(true).SetPriority(Priority.Higher).SetTag("Construction" + content.GetHashCode()).AddTo(taskManager);
            
            // 完了を見届けた時にしっかり抹殺してお祝い
            grid.OnBuildEnd.Where(c => c == content).Subscribe(_ => {
                taskManager.RemoveTask(task);
                // The task is removed before the celebration is queued, so construction does not
                // run again once the build has ended.
                CelebrateCompletion(content);
            }).AddTo(disposables);
        }
        
        protected void CelebrateCompletion(GridContent content)
        {
            // Celebrates only if the player's current cell is adjacent to the finished facility;
            // otherwise nothing is queued.
            Cell cell = grid.GetCellByPosition(cachedTransform.position);
            if( content.GetDelegateCells(1).Contains(cell) )
            {
                var task = new ActionTask(() => {
                    return Animate("Joy", true);
                });
            
                task.SetCanInterruptAll(true).SetPriority(Priority.Highest).SetTag("CelebrateCompletion" + content.GetHashCode()).AddTo(taskManager);
            }
        }
        
        /// <summary>
        /// 走って出てくる
        /// </summary>
        protected void RunToInsight()
        {
            var task = new ActionTask(() => {
                // Runs toward the camera transform's position; the task ends only after the idle
                // wait that follows arrival.
                Vector3 dest = BaseCamera.Instance.Transform.position;
                return RunAlongPath(dest).SelectMany(_ => {

                    // stateをIdleに
                    Idle();

                    // 3秒待ち（ちょうどカメラもその位置で止まるから）
                    return Observable.Timer(TimeSpan.FromSeconds(3)).Select(__ => Unit.Default);
                });
            });
            task.SetPriority(Priority.Default).SetTag("RunToInsight").SetCanInterruptAll(true).AddTo(taskManager);
        }
        
        /// <summary>
        /// 畑を彷徨く
        /// </summary>
        protected void CultivateFarm()
        {
            var task = new ActionTask(() => {
                // Picks a random farm that is not running; if there is none, or it has no adjacent
                // cell, control falls through to a one-second idle.
                var farm = grid.Contents.Values.Where(c => c is GridContentFarm).Select(c => c as GridContentFarm).Where(c => ! c.IsRunning.Value).Shuffle().FirstOrDefault();
                if (farm != null)
                {
                    var dest = farm.GetDelegateCells(1).Shuffle().FirstOrDefault();
                    if (dest != null)
                    {
                        // One start clip, six repeats of the middle clip and one end clip, with
                        // the hoe held until the sequence ends.
                        return RunAlongPath(dest.GetPosition()).Do(_ => {
                            // 施設に合わせた場所の調整
                            LookAt(farm.Transform.position);
                            Hold(Character.Item.Hoe);
                        })
                        .SelectMany(__ => Animate(new string[]{
                            "201233_cultivateField",
                            "201234_cultivateField",
                            "201234_cultivateField",
                            "201234_cultivateField",
                            "201234_cultivateField",
                            "201234_cultivateField",
                            "201234_cultivateField",
                            "201235_cultivateField"
                        }, true)).Do(_ => UnHold());
                    }
                }
                // フォールバック
                Idle();
                return Observable.Timer(TimeSpan.FromSeconds(1)).Select(_ => Unit.Default);
                
            });
            
            //終了時にアイテムを片付ける
            task.SetTag("CultivateFarm").SetStopper(() => UnHold()).
                SetIsReusable(true).AddTo(taskManager);
                }
                
        /// <summary>
        /// Queued at the highest priority with interrupt-all set; the character turns to the camera
        /// before playing one random clip.
        /// </summary>
        protected void PlayRandomMotion()
        {
            var task = new ActionTask(() => {
                LookAtCamera();
                    return Animate(randomAnimations[UnityEngine.Random.Range(0, randomAnimations.Length)], true);
                });
            task.SetPriority(Priority.Highest).SetCanInterruptAll(true).SetTag("PlayRandomMotion").AddTo(taskManager);
        }
        
        /// <summary>
        /// Unity message sent when no camera renders this object any more; it feeds the Subject
        /// that starts the chase chain.
        /// </summary>
        protected void OnBecameInvisible()
        {
            onBecameInvisible.OnNext(Unit.Default);
        }
        
        protected void OnBecameVisible()
        {
            onBecameVisible.OnNext(Unit.Default);
        }
        
        public override void Select()
        {
            base.Select();
            
            // ランダムでモーションを再生
            PlayRandomMotion();
        }
    }
}
