/*
 * Runs the title screen. Awake caches the title container and writes the version label. The Start
 * coroutine starts the title music, waits one frame, then sends the device token to the top API
 * and shows the title 0.6 seconds later. The server reply lands in OnReceivedTop, which branches
 * on install_flag. A fresh install only gets a tap that routes into the tutorial. A returning user
 * first has top data imported and purchases restored, then gets a tutorial step, a back-button
 * quit prompt and a tap that routes to the quest, base or tutorial scene. Subscriptions added to
 * disposables are released together in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using LitJson;

namespace Island.Top
{
    public class Login : MonoBehaviour
    {
        /// <summary>
        /// Holds the cache-clear, title-tap and back-button subscriptions so they all end when this
        /// object is destroyed.
        /// </summary>
        private UniRx.CompositeDisposable disposables = new UniRx.CompositeDisposable();
        private GameObject title;
        public Login()
        {
            disposables = new UniRx.CompositeDisposable();
        }
        void Awake()
        {
            // Cached here because Start activates it only after the top request has gone out and
            // the 0.6 second wait has passed.
            title = GameObject.Find("UI Root/Camera/Container/Title").gameObject;
            GameObject.Find("UI Root/Camera/AppVersion").GetComponent<UILabel>().text = string.Format("Ver {0}", "1.1.0");
        }
        private System.Collections.IEnumerator Start()
        {
            SoundManager.Instance.PushBGM("Sounds/Common/BGM/bgm_title", 2f);
            // Defers reading the device token and sending the request by one frame after the music
            // is pushed.
            yield return null;
            {
                string deviceToken = GameManager.Instance.RemotePush.deviceToken;
                UnityEngine.Debug.Log("DeviceToken: " + deviceToken);
                // The token is sent twice, once RSA-encrypted with the embedded public key and
                // once hashed. The reply is handled by OnReceivedTop whenever it arrives,
                // independently of the title reveal below.
                UniRx.ObservableExtensions.Subscribe(API.Top(OSInfo.encryptRsa(deviceToken, "<RSAKeyValue><Modulus>2liRYJkmUBjoZQWNQSxA1SaTPHiwee1NbRgWqYvaQVkVWqbhL2v3ayM1w55EhdnknzI30rV/dXH+P+NSVb6A7quWlgjkKWTkT3BdJ5fAyHxjnbkTXphgdUU9zmbkukfkK0N5IaPpRHB8dT9SAJB3iY8aIPBoS3F5FCVhswpYFRboyWGcT3l1PB3FZ9KYvg7IUf7w9W8cJoydBEKCy0dOqMIu7T+3SPltDaRGhwmxGoeAwePgjvaJnXwqgjJgPacuoWK+9LN5sPpTiYN0F3B/ql7pM7ffkG12Z+YeuASegZKJmejBOP4ev77QIplJwbXLs/QYt1qZc8SxidNvAU2D8Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"), OSInfo.getHashedStr(deviceToken)), new System.Action<RequestObject>(OnReceivedTop));
                yield return new WaitForSeconds(0.6f);
                title.SetActive(true);
            }
            // The cache-clear button is wired without waiting for the server reply. Confirming
            // closes the popup, sets ForceCacheClear and reloads the starting scene. Cancelling
            // only closes the popup.
            UniRx.DisposableExtensions.AddTo(UniRx.ObservableExtensions.Subscribe(NGUIExtensions.AsClickObservable(GameObject.Find("UI Root/Camera/CacheClear").GetComponent<UIButton>()), new System.Action<UIButton>((_) =>
            {
                IFragmentExtensions.PushTo(Island.UI.TextPopup.Create().SetTitle("キャッシュクリア").SetText("画像データのキャッシュを消去します。\nキャッシュを消去することでセーブデータが消えることはありません。").SetPositive("はい", () =>
                {
                    Island.UI.Fragments.Pop(1, false);
                    GlobalObject.Instance.ForceCacheClear = true;
                    SceneManager.Instance.ChangeToStartingScene();
                }).SetNegative("いいえ", () =>
                                    {
                                        Island.UI.Fragments.Pop(1, false);
                                    }), true);
                })), disposables);
        }
        //ここのレスポンス
        private void OnReceivedTop(RequestObject request)
        {
            
            // An install_flag of exactly 1 takes the fresh-install branch. A missing key or any
            // other value falls through to the returning-user branch.
            JsonData res = request.GetJson();
            if ((Util.JsonDataContainsKey(res, "install_flag") && ((int)res ["install_flag"]== 1)))
            {
                //Init timer
                Timer.Init((int)res ["now"]);
                // For a fresh install the title tap sends the player straight into the tutorial at
                // the Question step. Timer is seeded only on this branch.
                UniRx.DisposableExtensions.AddTo(UniRx.ObservableExtensions.Subscribe(NGUIExtensions.AsClickObservable(GameObject.Find("UI Root/Camera/Container").GetComponent<UIButton>()), new System.Action<UIButton>((_ /* lambda expression */) =>
                        {
                        #region Tutorialかどうかを判定
                        //TutorialScene へ飛ばす
                        GameManager.TutorialStateNo = TutorialState.Question;
                           Island.Tutorial.TutorialController.BroadcastMessage("msgChangeToTutorialScene", null);
                        #endregion
                        })), disposables);
            }else{
                //instantiate model & restore user purchased data
                UniRx.DisposableExtensions.AddTo(UniRx.ObservableExtensions.Subscribe(UniRx.Observable.SelectMany(Util.ImportTopData(res), (_ /* lambda expression */) => RestoreBilling()), new System.Action<UniRx.Unit>((_ /* lambda expression */) =>
                    {
                        // Runs only after ImportTopData has emitted and the RestoreBilling it
                        // triggers through SelectMany has emitted. Only then are the back button
                        // and tap handler wired.
                        UnityEngine.Debug.Log("tutorial_end_date = " + res["user_data"]["tutorial_end_date"]);

                        // A null tutorial_end_date means the tutorial is unfinished, and the state
                        // resumes one past the last completed scene. For example, tutorial_scene 2
                        // sets the TutorialState whose value is 3. A non-null date leaves
                        // TutorialStateNo as it was.
                        if (res["user_data"]["tutorial_end_date"] == null)
                        { //チュートリアルが完了していない場合は、次に行かなきゃいけないチュートリアルシーンの番号を代入
                            UnityEngine.Debug.Log("already completed tutorial scene = " + res["user_data"]["tutorial_scene"]);
                            GameManager.TutorialStateNo = (TutorialState)((int)res["user_data"]["tutorial_scene"] + 1);
                        }

                        // The quit prompt is pushed onto BackButton, and its disposable joins
                        // disposables so the operation is removed with this object.
                        UniRx.DisposableExtensions.AddTo(BackButton.Instance.PushOperation(new BackButton.Operation(() =>
                                    {
                                        IFragmentExtensions.PushTo(Island.UI.TextPopup.Create().SetTitle("確認").SetText("ゲームを終了しますか？").SetPositive("はい", () =>
                                                                                                                                                                  {
                                            UnityEngine.Application.Quit();
                                        }).SetNegative("いいえ", () =>
                                                                   {
                                            Island.UI.Fragments.Pop(1, false);
                                        }), true);
                                        return UniRx.Observable.Return<bool>(false);
                                    })), disposables);
                                    // Tap handler for returning users. TutorialStateNo None means
                                    // no tutorial step is pending, so the player goes to the quest
                                    // or base flow.
                                    UniRx.DisposableExtensions.AddTo(UniRx.ObservableExtensions.Subscribe(NGUIExtensions.AsClickObservable(GameObject.Find("UI Root/Camera/Container").GetComponent<UIButton>()), new System.Action<UIButton>((_) =>
                                    {
                                        SoundManager.Instance.PlaySE("Sounds/Common/Jingle/GameStart", 0f);
                    if(GameManager.TutorialStateNo == TutorialState.None)
                    {
                        var reConnect = Island.Quest.ReConnectionInfo.Get();
                        UnityEngine.Debug.Log(reConnect);
                        // A stored reconnection record offers to resume the interrupted quest.
                        // Choosing camp goes to the base scene instead, which the prompt text says
                        // discards that interrupted data. With no record the player goes straight
                        // to the base scene.
                        if(!(reConnect == null))
                        {
                            IFragmentExtensions.PushTo(Island.UI.TextPopup.Create().SetTitle("探索の再開").SetText("前回中断した探索の続きからはじめますか？\n(キャンプへ行くと中断した情報は破棄されます)").SetPositive("再開する", () =>
                            {
                                Island.UI.Fragments.Pop(1, false);
                                SceneManager.Instance.ChangeToQuestScene();
                                
                            }).SetNegative("キャンプへ", () =>
                            {
                                        Island.UI.Fragments.Pop(1, false);
                                        SceneManager.Instance.ChangeToBaseScene();
                                    } ), true);
                        }
                        else
                        {
                            SceneManager.Instance.ChangeToBaseScene();
                        }
                    }
                    else
                    {
                        // Any pending tutorial step is left to the tutorial controller through the
                        // broadcast message.
                        Island.Tutorial.TutorialController.BroadcastMessage("msgChangeToTutorialScene", null);
                    }
                                    })), disposables);
                    })), disposables);
            }
        }
        /// <summary>
        /// Without a BillingManager this logs an error and returns a single Unit, so the SelectMany
        /// chain in OnReceivedTop still emits and the title tap still gets wired.
        /// </summary>
        private IObservable<UniRx.Unit> RestoreBilling ()
        {
            if (BillingManager.Instance != null) {
                return BillingManager.Instance.Restore ();
            }
            UnityEngine.Debug.LogError ("BillingManager.Instance is Null!!!!!!!!!!");
            return UniRx.Observable.Return (UniRx.Unit.Default);
        }
        private void OnDestroy ()
        {
            // Ends every subscription added to disposables, so no title tap or back-button handler
            // outlives the scene object.
            disposables.Dispose ();
        }
    }
}
