/*
 * Holds four persisted integer settings, each limited to 0 or 1, and hands them out through a
 * lazily created single instance. Every accepted change is written to PlayerPrefs under the
 * setting's name and saved at once.
 */
using UnityEngine;

namespace Island
{
	//オプションマネージャ
public class OptionManager {
		private static OptionManager instance; //シングルトンパターンを使います。
		public readonly OptionProperty HighQualityGraphic;
		public readonly OptionProperty BGM;
		public readonly OptionProperty SE;
		public readonly OptionProperty PushNotification;
    
		
private OptionManager() {
            HighQualityGraphic = new OptionProperty ("HighQualityGraphic", 0, 0, 1);
			BGM = new OptionProperty ("BGM", 1, 0, 1);
			SE = new OptionProperty ("SE", 1, 0, 1);
			PushNotification = new OptionProperty ("PushNotification", 1, 0, 1);
		
		}
		
		public static OptionManager Instance {
			get {
				if (instance == null) {
					instance = new OptionManager (); //初期化処理をここで行う
				}
				return instance; //常に生成したインスタンスを返すようにします。
			}
		}
	}
		


		//オプションの設定項目
	public class OptionProperty :ReactiveProperty<int>
		{
			//設定項目の名称
			protected readonly string propertyName;
			
			public OptionProperty (string propertyName, int defaultValue, int minValue, int maxValue)
				: base(0)
			{
				this.propertyName = propertyName;
				// Min and Max must be set before Value, because the setter drops out-of-range
				// values. With both still 0, a default of 1 would be ignored.
				this.Min = minValue;
				this.Max = maxValue;

				//前回セーブされた値が取得できた場合はその値に、取得できなかったらデフォルト値をセットする
				if (PlayerPrefs.HasKey (propertyName)) {
					// A stored value outside Min..Max is rejected by the setter, which leaves the
					// 0 passed to the base constructor.
					Value = PlayerPrefs.GetInt (propertyName);
				} else
					Value = defaultValue;
			}
			
			// Min, Maxは変更されない値(全てのインスタンスで共通)
			public int Min { get; protected set; }

			public int Max { get; protected set; }
			
			// ゲーム全体でOptionPropertyの値が変更された時は、
			// Valueは必ずMin<=value<=Maxの範囲に収まる出なければならない。（Invariant）
			public override int Value {
				get {
					return base.Value;
				}
		
				set {
					if (Min <= value && value <= Max) {
						base.Value = value;
						PlayerPrefs.SetInt (propertyName, value);
						PlayerPrefs.Save ();
					}
				}
			}
	

	}
}
