using UnityEngine;
using DG.Tweening;

namespace Island.Tutorial
{
	/// <summary>
	/// The arrow over a camp building, seen through the main camera.
	/// </summary>
	public class CampBillboardYajirushi : BillboardYajirushi
	{
		public static CampBillboardYajirushi Create()
		{
			return Util.Instantiate<CampBillboardYajirushi>("Prefabs/Tutorial/" + typeof(CampBillboardYajirushi).Name);
		}

		protected override void Awake()
		{
			base.Awake();
			YajirushiTweens.Setup(this, out gameCamera, out tweenUpdown, out tweenLongtap, transTapNavi);
		}
	}

	/// <summary>
	/// The arrow over a quest object or the player, seen through the main camera.
	/// </summary>
	public class QuestBillboardYajirushi : BillboardYajirushi
	{
		public static QuestBillboardYajirushi Create()
		{
			return Util.Instantiate<QuestBillboardYajirushi>("Prefabs/Tutorial/" + typeof(QuestBillboardYajirushi).Name);
		}

		protected override void Awake()
		{
			base.Awake();
			YajirushiTweens.Setup(this, out gameCamera, out tweenUpdown, out tweenLongtap, transTapNavi);
		}
	}

	static class YajirushiTweens
	{
		/// <summary>
		/// The up-down bob and the long-press push of the tap pointer, made paused.
		/// </summary>
		public static void Setup(BillboardYajirushi self, out Camera camera, out Tweener updown, out Sequence longtap, Transform tapNavi)
		{
			camera = Camera.main;
			updown = tapNavi.DOLocalMoveY(20f, 0.5f).SetLoops(-1).SetAutoKill(false).Pause();
			longtap = DOTween.Sequence().Append(tapNavi.DOLocalMoveY(-20f, 0.3f)).AppendInterval(0.7f).SetLoops(-1).SetAutoKill(false).Pause();
		}
	}
}
