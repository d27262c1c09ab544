using System.Collections.Generic;
using UnityEngine;
using Island.Register;
using System.Collections;
using Island.UI;
using Island;
using Island.Tutorial;

namespace Island
{
	public class StartingDownloadManager : LoadAssets 
	{
		public GameObject m_objLoadScreen;
		public UIManager m_uiManager;
		private VideoPlayerPlugin vp;
		private bool m_clicked;

		override protected void Awake()
		{
			base.Awake();
			waitMovie = true;
		}
		
		override protected void Start()
		{
			this.m_objLoadScreen.SetActive(false);
			
			base.Start();
			StartCoroutine(PlayMovie());
		}

		IEnumerator PlayMovie()
		{
		        Debug.Log("width: "+Screen.currentResolution.width);
		        vp = gameObject.AddComponent<VideoPlayerPlugin>();
				vp.Play();
				Debug.Log("isPlaying wait");
				#if FB
				#else
				EasyTouch.On_TouchUp += OnSimpleTap;
				#endif
				while(vp.IsPlaying)
				{
					yield return null;
				}
	                yield return new WaitForSeconds(0.5f);

	                yield return new WaitForEndOfFrame();
			Debug.Log("movie finish!!");
	
			OnClick();
		}
		void OnSimpleTap(Gesture gesture)
		{
			Debug.Log("OnSimpleTap : "+GameManager.Installed + " : " + finishRead);
					if (GameManager.Installed || finishRead)OnClick();
		}

		void OnClick()
		{
			Debug.Log("OnClick");
			if (m_clicked) return;
			m_clicked = true;
			EasyTouch.On_TouchUp -= OnSimpleTap;

			vp.Stop();

			m_objLoadScreen.SetActive(!finishRead);
			waitMovie = false;
			StartCoroutine(PlaySound());
		}

		IEnumerator PlaySound()
		{
			while(Pool.CheckAssetBundles("Sounds/Base/BGM/bgm_camp_daytime") == null)
			{
				yield return null;
			}

			SoundManager.Instance.PushBGM("Sounds/Base/BGM/bgm_camp_daytime", 2f);
		}

		protected void OnDestroy()
		{
			#if FB
			#else
			EasyTouch.On_TouchUp -= OnSimpleTap;
			#endif
		}
	}
}
