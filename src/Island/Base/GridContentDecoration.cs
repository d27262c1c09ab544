/*
 * Plays a decoration's animation as soon as its model loads, and lets the player toggle it on and
 * off by selecting the object. The animeRunning flag changes only when the animation component
 * exists, so selections made before loading do nothing.
 */
using UnityEngine;
using System;
using UniRx;

namespace Island.Base
{
	public class GridContentDecoration : GridContent
	{
		protected nk_Island_FacilitiesAnime facilityAnime;
		protected bool animeRunning = false;

		protected override IObservable<Unit> Load3DModel()
		{
			var obs = base.Load3DModel();
			obs.DelayFrame(1).Subscribe(_ =>
			{
				facilityAnime = GetComponentInChildren<nk_Island_FacilitiesAnime>();
				AnimeStart();
			});
			return obs;
		}

		public override void Select()
		{
			base.Select();

			if (animeRunning) {
				AnimeStop();
			} else {
				AnimeStart();
			}
		}

		protected void AnimeStart()
		{
			if (facilityAnime != null)
			{
                animeRunning = true;
				facilityAnime.AnimeStart();
			}
		}

		protected void AnimeStop()
		{
			if (facilityAnime != null)
			{
                animeRunning = false;
				facilityAnime.AnimeStop();
			}
		}
	}
}
