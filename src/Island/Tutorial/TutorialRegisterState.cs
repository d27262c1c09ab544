/*
 * Shows the navi character's reactions during registration. Static flags make each of the three
 * prompts appear only once per process run. msgRegisterDone ends the sequence at once.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using LitJson;
using DG.Tweening;

namespace Island.Tutorial
{
	public class TutorialRegisterState : TutorialStateBase
	{
		/// <summary>
		/// Static, so the flag is shared across all instances and kept for the whole run.
		/// </summary>
		static bool isFirsttime = true;

		void msgUserInputDone(object param)
		{
			var pars = param as Hashtable;
			string username = (string)pars["username"];
			// The first time, callback runs after the speech ends; later calls run it immediately.
			System.Action callback = (System.Action)pars["callback"];

			//  初回は「素敵な名前だね！」を表示する
			if (isFirsttime)
				NaviCharaSpeakThenHide(new Navi[] { new Navi(string.Format("{0}！\r\nとってもいい名前だね！\r\nもっとキミの事を教えてよ", username), Bird.Anime.SuperHappy) })
					.Subscribe(_ => callback.Call());
			else
				callback.Call();
			// Cleared after either branch, so only the first name entry gets the reply.
			isFirsttime = false;
		}

		static bool isFirsttime2 = true;
		void msgSexstobeSelected(object param)
		{
			if (isFirsttime2)
				NaviCharaSpeakThenHide(new Navi[] { new Navi("キミは\r\n男の子？　女の子？", Bird.Anime.Normal) });
			isFirsttime2 = false;
		}

		static bool isFirsttime3 = true;
		void msgLookstobeSelected(object param)
		{
			if (isFirsttime3)
				NaviCharaSpeakThenHide(new Navi[] { new Navi("キミは\r\nどんな目や\r\n髪型をしているの？", Bird.Anime.Normal) });
			isFirsttime3 = false;
		}

		void msgRegisterDone()
		{
			EndOfSequence(null);
		}



		// クエスト進行
		protected override void EndOfSequence(IObservable<Unit> stream)
		{
			//  ナビキャラと話したときになったとおりここは何もしない方向で
			base.EndOfSequence(Observable.Return(Unit.Default));
		}
	}
}
