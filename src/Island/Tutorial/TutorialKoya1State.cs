/*
 * Runs a scripted camp tutorial that walks the player through building one facility and buying
 * coins. It begins with a camera movie, then chains dialogue, guidance markers (yajirushi2d and
 * yajirushi3d) and one-shot click subscriptions, each step subscribing to the next. The steps are:
 * build button, category 1, the Koya icon, the coin shop, a purchase, the build confirmation,
 * waiting for the build, and a tap on the finished building. Long-lived subscriptions go to
 * disposablesOnDestroy, while the subscriptions used during the build wait go to
 * temporaryDisposables and are cleared when the build ends. EndOfSequence sends posx, posy and
 * TheBuilding's result to the server.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using Island.Base;
using System.Linq;
using Island.Quest;
using Island.UI;
using Island.Model;
using UniRx;
using Island.UI.Base;

namespace Island.Tutorial
{
	/// <summary>
	/// Tutorial state whose steps are linked through Rx continuations and callback fields on shared
	/// UI objects rather than a central step counter.
	/// </summary>
	public class TutorialKoya1State : TutorialCampStateBase
	{
		/// <summary>
		/// Build menu block taken from baseuiManager in PrepareForSomethingBeforeStart; it is
		/// pushed, hidden and queried again in several later steps.
		/// </summary>
		private TutorialFacilityBuildBlock Facility;
		private UIButton BuildingButton;
		/// <summary>
		/// Set in BuildingEnd; EndOfSequence needs it to store the server-assigned id.
		/// </summary>
		private GameObject TheBuilding;
		
		/// <summary>
		/// Stored from the integer message values in msgKoyaPosition and sent with the clear
		/// request.
		/// </summary>
		private float posx;
		private float posy;

		public TutorialKoya1State ()
		{}
		
		#region movie
		private void MovieStart()
		{
			CameraWork();
		}
		
		private void MovieEnd()
		{
			SeqHajimari();
		}

		/// <summary>
		/// Removes the CampPlayer component, not its GameObject, so the player cannot be controlled
		/// while the camera plays; the component is added back once the movie finishes.
		/// </summary>
		private void CameraWork()
		{
			var player = UnityEngine.Object.FindObjectOfType<CampPlayer>();
			player.transform.position = Vector3.zero;
			GameObject playerGO = player.gameObject;
			var myAnimation = player.GetComponentInChildren<CharacterAnimation>();
			GameObject.Destroy(player);

			tutorialcamerawork.LookCloseAt2(playerGO.transform);

			// These are filled inside the first timer step and read in the second, so the
			// "Alarmed" clip gets back its original wrap mode and speed after being looped at 0.3
			// speed.
			WrapMode cachedWrapMode = WrapMode.Default;
			float cachedSpeed = 0f;

			// Timeline: wait 0.3 s, then rotate the camera and loop "Alarmed" for 5 s, then
			// restore the clip and zoom out by 4, and only after the zoom completes hand control
			// back and call MovieEnd.
			Observable.Timer(TimeSpan.FromSeconds(0.3f))
				.SelectMany(_ => { 
					            tutorialcamerawork.RotateAround2(playerGO.transform, false);

					            cachedWrapMode = myAnimation.myAnimation["Alarmed"].wrapMode;
					            cachedSpeed = myAnimation.myAnimation["Alarmed"].speed;

								myAnimation.myAnimation["Alarmed"].wrapMode = WrapMode.Loop;
								myAnimation.myAnimation["Alarmed"].speed = 0.3f;
								myAnimation.Play("Alarmed", true);
								return Observable.Timer(TimeSpan.FromSeconds(5)); 
				            })
				.SelectMany(_ => { 
					            myAnimation.myAnimation["Alarmed"].wrapMode = cachedWrapMode;
								myAnimation.myAnimation["Alarmed"].speed = cachedSpeed;
								return tutorialcamerawork.ZoomOutFrom(playerGO.transform, 4f); 
				            })
				.Subscribe(() => 
					{ 
						playerGO.AddComponent<CampPlayer>();
					
						MovieEnd();

					}).AddTo(disposablesOnDestroy);
		}
		#endregion

		private void SeqHajimari()
		{
			// Runs after the whole dialogue completes; the build button is enabled only then, and
			// Take(1) makes only the first click advance the tutorial.
			ConsecutiveSelifImmediate(Selifs.Koya1.hajimari)
				.Subscribe(() => { 
					baseuiManager.EnableBuildButton(true);

					yajirushi2d.ShowAt(BuildingButton.gameObject, 150f);

					BuildingButton.AsClickObservable()
					.Take(1)
					.Subscribe(_1 => { BuildingButtonPushed(); }).AddTo(disposablesOnDestroy);

				}).AddTo(disposablesOnDestroy);
		}

		public void BuildingButtonPushed()
		{
			var category1button = Facility.gameObject.FindDeep("Category1", true);

			yajirushi2d.ShowAt(category1button, -90f);

			baseuiManager.EnableBuildButton(false);

			// Category indices other than 1 are ignored, and only the first selection of category
			// 1 moves on.
			Facility.WhenCategorySelected
				.Where((int i ) => { return i == 1; })
				.Take(1)
				.Subscribe((int index) => 
					{ 
						FacilityButtonPushed(); 
					
					}).AddTo(disposablesOnDestroy);
		}

		public void FacilityButtonPushed()
		{
			Debug.Log ("FacilityButtonPushed");
			yajirushi2d.Hide();
			
			// The Koya icon is looked up after the speech ends, so the marker targets the icon
			// that exists at that moment; only its first click counts.
			NaviCharaSpeakThenHide(Selifs.Koya1.kensetsugamen)
				.SelectMany(_ => {
							var icon = Facility.GetKoyaIcon();
							yajirushi2d.ShowAt(icon.gameObject, 0f);
							return icon.OnClick.Take(1);
							})
				.Subscribe((_) => { KoyaButtonPushed(); }).AddTo(disposablesOnDestroy);
		}

		public void KoyaButtonPushed()
		{
			yajirushi2d.Hide();
			
			ConsecutiveSelifImmediate(Selifs.Koya1.hitsuyou)
				.Subscribe(tuple => { 

								if(tuple.Item1 == 1)
								{
									var detail = UnityEngine.Object.FindObjectOfType<FacilityBuildDetailBlock>();
									Debug.Log(detail);
									var detailContainer = detail.transform.Find("Frame/Container");

									var descLabel = detailContainer.transform.Find("Bg/Sprite/Label");
									var coinvalue = detailContainer.transform.Find("Coin/Value");

									TutorialLongTapNotify.Create().ShowAt(descLabel, 1f)
										.SelectMany(_ => TutorialLongTapNotify.Create().ShowAt(coinvalue, 1f))
										.Subscribe(_ => { varNaviCharaL.ReleaseHaltState(); })
										.AddTo(disposablesOnDestroy);
								}

							},() => { 
								// On dialogue completion, hiding the facility block will later
								// trigger Seq4.
								Fragments.PopAll();
								Facility.OnHidden = Seq4;
							}).AddTo(disposablesOnDestroy);
		}

		void Seq4 ()
		{
			// Cleared first so that later hides of the block do not start the coin step again.
			Facility.OnHidden = null;
			CoinButtonEnable(true);

			var coinButton = GameObject.Find("Header/Coin/Button");

			yajirushi2d.ShowAt(coinButton, 0f);
			// Overrides the position set by ShowAt with a fixed local offset of (10, 25).
			yajirushi2d.transform.localPosition = new Vector3(10f, 25f, 0f);
			
			var header = GameObject.Find("Header").GetComponent<Header>();
			
			header.buyCoin.AsClickObservable().Take(1)
			.Subscribe((_) => { ShopButtonPushed(); }).AddTo(disposablesOnDestroy);
		}

		void ShopButtonPushed()
		{
			yajirushi2d.Hide();

			CoinButtonEnable(false);

			// Local container for this step's subscriptions; the click handler at the end disposes
			// it, which also ends that click subscription.
			var ldisposables = new CompositeDisposable();
			
			var coinlistblock = CoinListBlock.Instance;
			// Runs whenever the coin list is shown; the cheapest button is captured before the
			// dialogue starts.
			coinlistblock.OnShown = () => {
										var icon = coinlistblock.GetLeastPricedButton();
										
										ConsecutiveSelifImmediate (Selifs.Koya1.coinkounyuu)
											.Subscribe ( tuple => { 
											
											                    // At line index 3, ten diamonds are granted, and the
											                    // dialogue resumes once that effect emits.
											                    if (tuple.Item1 == 3) {

																		    tutorialFx.DiamondGet(10)
																				    .Subscribe(_ => { 
																				        ReleaseHaltState();

																				    }).AddTo(disposablesOnDestroy);
															    }

															}, () => {
																		// After the dialogue, a custom movement of zero
																		// keeps the scroll view from moving, so the marked
																		// button stays under the marker.
																		coinlistblock.scrollView.movement = UIScrollView.Movement.Custom;
																		coinlistblock.scrollView.customMovement = Vector2.zero;	
																		yajirushi2d.ShowAt(icon.gameObject, 0f);

																		icon.AsClickObservable()
																			.Subscribe((_1) => 
																				      {
																						   yajirushi2d.Hide();
																						   ldisposables.Dispose(); 
																								} ).AddTo(ldisposables); }).AddTo(ldisposables);
									  };
		}
		
		/// <summary>
		/// Coins the is purchased.
		/// </summary>
		/// <param name="param">Param.</param>
		public void msg_CoinIsPurchased(object param)
		{
			CoinListBlock.Instance.EnableAll(false);
			
			// Unboxing cast; any payload that is not a boxed int throws here.
			var amount = (int)param;
			
			Debug.Log("coin amount=" + amount);
			
			// For each CoinGet emission: add the coins (playing the sound only when AddCoin
			// returns true) and pop one fragment. Then, 1 s later, push the facility block back;
			// 1.2 s after that, select its category; then go to Seq6.
			tutorialFx.CoinGet(amount)
						.Do(_ => { 
						            if(User.Instance.AddCoin(amount))
						            {
						                SoundManager.Instance.PlaySE ("Sounds/Common/SE/24", 0f, false, false, false);
						            }

						            yajirushi2d.Hide(); Fragments.Pop(1, false); })
						.Delay(TimeSpan.FromSeconds(1.0f))
				.Do ((_) => { Fragments.Push(Facility, true); })
				.Delay(TimeSpan.FromSeconds(1.2f))
				.Do ( _ => { Facility.tutorialSelectCategory(); })
				.Subscribe(_ => { Seq6(); }).AddTo(disposablesOnDestroy);
		}

		private void Seq6()
		{
			Debug.Log("Seq6");
			var icon = Facility.GetKoyaIcon();
			yajirushi2d.ShowAt(icon.gameObject, 0f);
			
			// Reads the icon again because the facility block was just pushed back.
			icon.OnClick.Take(1)
				.Subscribe((_) => { KoyaIsClicked(); }).AddTo(disposablesOnDestroy);
		}
		
		private void KoyaIsClicked()
		{
			Debug.Log("KoyaIsClicked");

			yajirushi2d.Hide();
			
			var fblock = Util.NGUIFindDeep("FacilityBuildDetailBlock", true).GetComponent<FacilityBuildDetailBlock>();


			// Path into the first plate of the detail list; a renamed child makes Find return null
			// and the next line throws.
			var button = fblock.transform.Find("Frame/List/ScrollView/Grid/FacilityBuildDetailNewPlate/Container/Button");
			yajirushi2d.ShowAt(button.gameObject, 0f);

			// Diverts the next building-menu event to the tutorial handler, which restores the
			// normal handler.
			inputManager.onBuildingMenuAppear = OnTutorialBuildingMenuAppear;
		}
		
		private void buildingMenuAppear()
		{
			Debug.Log("OnBuildingMenuAppear");
			
			var menu = UnityEngine.Object.FindObjectOfType<GridContentBuildingMenu>();
			
			menu.EnableNo(false);
			// Subscribed with +=, so YesBuild removes itself on its first call to avoid repeated
			// handling.
			menu.OnYes += YesBuild;
			
			var yesbutton = menu.transform.Find("Yes/Button");
			
			Debug.Log(yesbutton);
			
			yajirushi2d.ShowAt(yesbutton.gameObject, 0f);
		}
		
		
		private void YesBuild(GridContent gridcontent)
		{
			yajirushi2d.Hide();
			yajirushi3d.Hide();
			UnityEngine.Object.FindObjectOfType<GridContentBuildingMenu>().OnYes -= YesBuild;

			// decide not to complete quickly
			var rt = RemainingTime.Instance;
			// Both the global timer and this building's model are stopped so the build waits for
			// the tutorial. The crystal button is disabled until the diamond reward has been
			// given.
			rt.IsStop = true;
			gridcontent.Model.IsStop = true;

			var crystalButton = rt.gameObject.FindDeep("CrystalButton", true);
			crystalButton.transform.Enable(false);

			yajirushi3d.SetAnimation(BillboardYajirushi.AnimeType.Koya);
			NaviCharaSpeakThenHide(Selifs.Koya1.kensetsukaishi)
				.SelectMany(_ => { return tutorialFx.DiamondGet(10); })
				.Do (_ => { crystalButton.transform.Enable(true); })
				.Subscribe(_ => 
				           {
								
				               // Item1 true means the timer UI is shown, so the marker moves to
				               // the crystal button; false puts the 3D marker back over the
				               // building.
				               rt.WhenShown.Subscribe((predicated) => { 
				                                          if(predicated.Item1)
				                                          {
															    Debug.Log("shown");
				                                                yajirushi3d.Hide();
				                                                yajirushi2d.ShowAt(crystalButton, 0f);
				                                          }
				                                          else
				                                          {
				                                              Debug.Log("hidden");
				                                              yajirushi3d.ShowOn(gridcontent.gameObject, -80f, Vector3.zero);
				                                              yajirushi2d.Hide();
				                                          }

				                                      }).AddTo(temporaryDisposables);

							   // A separate Yajirushi2d instance marks the popup button; clicking
							   // it clears the model's IsStop so the build continues.
							   rt.onPopupShown = (button) => { 
																 yajirushi3d.Hide();
																 yajirushi2d.Hide();
				                                                 Yajirushi2d.Create().ShowAt(button.gameObject, 0f);
				                                                 button.AsClickObservable()
																	.Take(1)
																	.Subscribe(__ => { gridcontent.Model.IsStop = false; }).AddTo(temporaryDisposables);
				                                             };

						   })
				.AddTo(disposablesOnDestroy);

			// Only the first build-end event from this grid moves on to BuildingEnd.
			gridcontent.Grid.OnBuildEnd.Take(1)
				.Subscribe(gcontent => { BuildingEnd(gcontent); }).AddTo(disposablesOnDestroy);
		}

		public void BuildingEnd(GridContent gridcontent)
		{
			UnDelegateExceptNavi();

			// Drops the WhenShown and popup-button subscriptions made in YesBuild.
			ResetTemporaryDisposable();
			
			yajirushi3d.Hide();

			TheBuilding = gridcontent.gameObject;

			// Waits 1 s before the speech, then shows the tap marker and waits for the first
			// tap-completion.
			Observable.Timer(TimeSpan.FromSeconds(1.0f))
				.SelectMany(_ => NaviCharaSpeakThenHide(Selifs.Koya1.afterkensetsu))
				.Subscribe ((_) => { 

								yajirushi3d.SetAnimation(BillboardYajirushi.AnimeType.Tap).ShowOn(TheBuilding, -80f, Vector3.zero);
								
								gridcontent.Grid.OnBuildCompletedByTap.Take(1)
									.Subscribe(c => { BuildingTap(c); }).AddTo(disposablesOnDestroy);
						 		
						 	}).AddTo(disposablesOnDestroy);
		}

		public void BuildingTap(GridContent gridcontent)
		{
			ResetTemporaryDisposable();
			
			yajirushi3d.Hide();

			var levelupui = UnityEngine.Object.FindObjectOfType<UserLevelUp>();

			// Clears itself at once so the level-up dialog's later closes do not run the sequence
			// again.
			levelupui.OnClosed = () => {
				levelupui.OnClosed = null;

				TutorialFlashFx06 fx_06 = null;
				TutorialFlashFx06 fx_06_2 = null;

				ConsecutiveSelifImmediate(Selifs.Koya1.afterlevelup)
					.Subscribe(tuple => { 

				                        // At line index 1, flash labels point at the level value
				                        // and then the experience value, after which the navi
				                        // character resumes and waits for one click.
				                        if(tuple.Item1 == 1)
				                        {
											var header = Util.NGUIFindDeep("Header", true);
											var levelValue = header.transform.Find("Level");
											var exp = header.transform.Find("Exp");
											fx_06 = TutorialFlashFx06.Create().Words("レベルだよ");
											fx_06_2 = TutorialFlashFx06.Create().Words("経験値だよ");

											fx_06.ShowAt(levelValue)
												.SelectMany(_ => fx_06_2.Words("経験値だよ").ShowAt(exp))
												.SelectMany(_ => { 
												                    varNaviCharaL.ReleaseHaltState(); 
												                    return varNaviCharaL.WhenClickedAfterSpeakDone.Take(1); 
																})
												.Subscribe(_ => { 
												                })
												.AddTo(disposablesOnDestroy);
				                        }
									}, () => {

						                var camera = tutorialcamerawork.mainbaseCamera;
				                    	var grayScale = camera.GetComponent<GrayscaleEffect>();

				                    	// Hides the labels created at line index 1 before the
				                    	// sequence ends.
				                    	fx_06.Hide();
				                    	fx_06_2.Hide();

				                    	// We notify gridcontent of server that building is finished.
				                    	EndOfSequence(null);
				                    	}).AddTo(disposablesOnDestroy);
				};
		}

		private void msgKoyaPosition(object param)
		{
			var message = param as Hashtable;
			
			// The values are unboxed as int and stored as float; for example posx 12 becomes 12f.
			posx = (int)message["posx"];
			posy = (int)message["posy"];
			
			Debug.Log("msgKoyaPosition: x=" + posx + ", y=" + posy);
		}

		#region implemented abstract members of Island.Tutorial.TutorialCampStateBase

		protected override void EndOfSequence (IObservable<UniRx.Unit> stream)
		{
			// The passed stream is ignored; the clear request replaces it, and its JSON "id" is
			// written to the GridContentHome model on TheBuilding.
			base.EndOfSequence (API.TutorialCleared4(posx, posy).Select(request => {
																var data = request.GetJson();
																Debug.Log(data);
																TheBuilding.GetComponent<GridContentHome>().Model.id = (int)data["id"];
																return Unit.Default; 
															 }));
		}

		protected override void PrepareForSomethingBeforeStart ()
		{
			Facility = baseuiManager.tutorialFacilityBuildBlock;
			// Runs on every show: only category 1 stays usable and the scroll view is locked.
			Facility.OnShown = () => { 
										Debug.Log("onshown");
										Facility.ButtonExceptCategory1Enable(false); 

										var view = Facility.gameObject.FindDeep("ScrollView", true);
										var scroll = view.GetComponent<UIScrollView>();

										scroll.Lock();
			                                 
			                        };
			
			BuildingButton = baseuiManager.buildButton;
		}

		protected override void StartCampSequence ()
		{
			missionheadline.ChangeWords("プロローグ キャンプに[0800ff]ワラのござ[-]をつくろう！").Show();
			varNaviCharaL.SetBgClear();
			titleplate.SetBackButtonDestroy();
			
			MovieStart();
		}


		private void OnTutorialBuildingMenuAppear(GridContentBuildingMenu menu)
		{
			// Restores the normal handler first, so later building-menu events skip this tutorial
			// path.
			inputManager.onBuildingMenuAppear = OnBuildingMenuAppear;
			
			UnDelegateAllInput();
			
			NaviCharaSpeakThenHide(Selifs.Koya1.onkensetsuandcomebacktocamp)
				.Subscribe(__ => { buildingMenuAppear(); }).AddTo(disposablesOnDestroy);
		}
		#endregion
	}
}
