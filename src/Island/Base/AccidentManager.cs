/*
 * Reacts to accident data carried on successful API responses: Awake subscribes UpdateAccident to
 * API.OnSuccess, which parses the "accident" array, keeps its entry as the shared model and
 * dispatches on its status. Beginning shows the accident UI, then moves the model to Running;
 * Running applies weather and calls API.TimeUp when time_limit is 0; Clear grants rewards after
 * the success UI emits.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;
using DG.Tweening;
using LitJson;
using System.Linq;

using Island.UI;
using Island.Model;
using Island.Quest;

namespace Island.Base
{
	
	public class AccidentManager : MonoBehaviour
	{
		private static AccidentManager instance;
		private GameObject uiPrefab;
		private WeatherManager _weather;
		private Transform _root;
		private UI.Accident _ui;
		
		private IDisposable disposable;
		private Island.Model.Accident model;

		/// <summary>
		/// Adding the component runs its Awake immediately, which assigns instance and loads the UI
		/// prefab.
		/// </summary>
		public static AccidentManager Instance {
			get {
				if (instance == null) {
					var go = new GameObject ();
					instance = go.AddComponent<AccidentManager> ();
				}
				return instance;
			}
		}

		private WeatherManager weather {
			get {
				if (_weather == null) {
					_weather = FindObjectOfType<WeatherManager> ();
				}
				return _weather;
			}
		}

		private Transform root {
			get {
				if (_root == null) {
					_root = GameObject.Find ("UI Root").transform;
				}
				return _root;
			}
		}

		/// <summary>
		/// Built on first use under "UI Root", so it relies on the prefab loaded in Awake.
		/// </summary>
		private UI.Accident ui {
			get {
				if (_ui == null) {
					var go = Instantiate (uiPrefab) as GameObject;
					go.transform.parent = root;
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
					_ui = go.GetComponent<UI.Accident> ();
				}
				return _ui;
			}
		}

		void Awake ()
		{
			instance = this;
			DontDestroyOnLoad (gameObject);
			uiPrefab = Pool.Load<GameObject> ("Prefabs/UI/Accident");
			disposable = API.OnSuccess.Subscribe (UpdateAccident);
		}

		void UpdateAccident (RequestObject request)
		{
			var accident = JsonMapper.ToObject<List<Island.Model.Accident>> (request.GetJson () ["accident"].ToJson ());

			// A response with no accident entries leaves the current model and UI unchanged.
			if (accident.Count == 0)
				return;
			
			// SingleOrDefault throws if the array holds more than one entry.
			model = accident.SingleOrDefault ();

			switch (model.status) {
			case Island.Model.Accident.StatusType.Beginning:
				Beginning ();
				break;
			case Island.Model.Accident.StatusType.Running:
				Running ();
				break;
			case Island.Model.Accident.StatusType.Clear:
				Clear ();
				break;
			}
		}

		void Beginning ()
		{
			ui.Show (model).Subscribe (m => {
				model.status = Island.Model.Accident.StatusType.Running;
				Running ();
			});
		}

		void Running ()
		{
			switch (model.weather_type) {
			case Island.Model.Accident.WeatherType.RainAndFogWithDuration:
				// Rain and fog both get 0.3 and last weather_value minutes, so a value of 5 gives
				// five minutes.
				weather.RainWithDuration (0.3f, TimeSpan.FromMinutes(model.weather_value));
				weather.FogWithDuration (0.3f, TimeSpan.FromMinutes(model.weather_value));
				break;
			}

			if (model.time_limit == 0) {
				TimeUp ();
			}
		}

		void Clear ()
		{
			ui.Success (model).Subscribe (m => {
				User.Instance.AddExp (model.result.exp);
				
				if (User.Instance.AddCoin (model.result.coin))
					SoundManager.Instance.PlaySE ("Sounds/Common/SE/24");
				
				// In a quest, items go to the rucksack at the local player's position; otherwise
				// to the warehouse at the origin.
				if (SceneManager.Instance.CurrentScene == Scene.Quest) {
                    GlobalObject.Instance.UserRucksack.Add(model.result.item_list, Island.Quest.Player.LocalPlayer.Position);
				} else {
					GlobalObject.Instance.UserWarehouse.Add (model.result.item_list, Vector3.zero);
				}
			});
		}

		void TimeUp ()
		{
			API.TimeUp ();
		}

		void OnDestroy ()
		{
			instance = null;
		}
	}
}
