/*
 * Creates its one instance on first use and keeps it across loads. ChangeTo raises OnChangeScene,
 * then loads the level; the following OnLevelWasLoaded starts Ready, which hands control to
 * onReady.
 */
using System;
using System.Collections;
using UnityEngine;
using Island.UI;

namespace Island
{
	/// <summary>
	/// Changes scenes by name. The screen and music stacks of the old scene are emptied first, and onReady
	/// runs once, a frame after the new scene has loaded.
	/// </summary>
	public class SceneManager : MonoBehaviour
	{
		static SceneManager instance;

		public static SceneManager Instance
		{
			get
			{
				// Built on first access on its own GameObject that survives loads, so onReady and
				// the Ready coroutine outlive the scene they were set in.
				if (instance == null) {
					var go = new GameObject("SceneManager");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<SceneManager>();
				}
				return instance;
			}
		}

		public Action onReady;

		/// <summary>
		/// Raised with the scene name just before a scene change.
		/// </summary>
		public static event Action<string> OnChangeScene;

		public Scene CurrentScene
		{
			get
			{
				// TutorialQuest also counts as Quest; any name not listed is Other.
				switch (Application.loadedLevelName) {
				case "Base": return Scene.Base;
				case "Quest":
				case "TutorialQuest": return Scene.Quest;
				default: return Scene.Other;
				}
			}
		}

		public void ChangeToStartingScene() { ChangeTo("Starting"); }
		public void ChangeToStartingDownloadScene() { ChangeTo("StartingDownload"); }
		public void ChangeToTopScene() { ChangeTo("Top"); }
		public void ChangeToRegisterScene() { ChangeTo("Register"); }
		public void ChangeToEstheticScene() { ChangeTo("Esthetic"); }
		public void ChangeToFriendBaseScene() { ChangeTo("FriendBase"); }
		public void ChangeToQuestScene() { ChangeTo("Quest"); }
		public void ChangeToQuestResultScene() { ChangeTo("QuestResult"); }
		public void ChangeToTutorialQuestionScene() { ChangeTo("TutorialQuestion"); }
		public void ChangeToTutorialQuestScene() { ChangeTo("TutorialQuest"); }
		public void ChangeToClearMovieScene() { ChangeTo("ClearMovie"); }

		public void ChangeToBaseScene() { ChangeTo("Base"); }

		void ChangeTo(string sceneName)
		{
			// Raised before anything is cleared or loaded, so handlers still see the old scene.
			if (OnChangeScene != null) OnChangeScene(sceneName);
			Fragments.ClearStack();
			AbstractBlock.Clear();
			AbstractPopup.Clear();
			BackStack.Clear();
			SoundManager.Instance.Clear();
			Application.LoadLevel(sceneName);
		}

		void OnLevelWasLoaded(int level)
		{
			StartCoroutine(Ready());
		}

		IEnumerator Ready()
		{
			// Waits one frame so the new scene's objects have a frame to start before onReady
			// runs.
			yield return null;
			// onReady is cleared before it runs, so a callback it sets for a later change is kept.
			var action = onReady;
			onReady = null;
			if (action != null) action();
		}

		void OnDestroy()
		{
			// Only the live instance clears the field, so the next Instance call builds a new one.
			if (instance == this) instance = null;
		}
	}
}
