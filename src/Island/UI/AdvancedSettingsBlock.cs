using UniRx;

namespace Island.UI
{
	/// <summary>
	/// The option menu's settings page: one toggle each (Frame/Container/BGM, SE, Push, Graphic) for the
	/// OptionManager settings. Turning BGM off fades the music out, on plays it again; the push setting
	/// is also sent to the server.
	/// </summary>
	public class AdvancedSettingsBlock : AbstractBlock
	{
		protected ToggleButton bgm, se, push, graphic;

		public override string Title { get { return "詳細設定"; } }

		protected override void Awake()
		{
			base.Awake();
			var container = myTransform.Find("Frame/Container");
			bgm = container.Find("BGM").GetComponent<ToggleButton>();
			se = container.Find("SE").GetComponent<ToggleButton>();
			push = container.Find("Push").GetComponent<ToggleButton>();
			graphic = container.Find("Graphic").GetComponent<ToggleButton>();
			var option = OptionManager.Instance;
			bgm.OnTap += t =>
			{
				option.BGM.Value = t.IsOn ? 1 : 0;
				SoundManager.Instance.CrossFadeBGM(SoundManager.Instance.nowSoundPath);
			};
			se.OnTap += t => option.SE.Value = t.IsOn ? 1 : 0;
			push.OnTap += t =>
			{
				option.PushNotification.Value = t.IsOn ? 1 : 0;
				API.OptionPushSwitch(option.PushNotification.Value);
			};
			graphic.OnTap += t => option.HighQualityGraphic.Value = t.IsOn ? 1 : 0;
		}

		protected override System.IObservable<Unit> PrepareFromBeforeShow()
		{
			var option = OptionManager.Instance;
			bgm.IsOn = option.BGM.Value == 1;
			se.IsOn = option.SE.Value == 1;
			push.IsOn = option.PushNotification.Value == 1;
			graphic.IsOn = option.HighQualityGraphic.Value == 1;
			return base.PrepareFromBeforeShow();
		}
	}
}
