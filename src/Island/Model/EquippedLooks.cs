/*
 * Keeps a character's equipped appearance: sex, four shape looks ids and three color ids, with one
 * stream for shape changes and one for color changes. Shape properties raise a change on every
 * assignment, even of the same value. Color changes are raised only when colors are set through
 * the LooksColor properties; the raw color fields raise nothing. Instances convert to and from
 * Photon Hashtables and dictionaries, GetNeedDiamondToEsthetic prices a new look, and Esthetic
 * applies it, sends it to the server and deducts diamonds on reply.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UniRx;
using Island.Master;
using LitJson;

namespace Island.Model
{
	/// <summary>
	/// 装備中の見た目や色
	/// </summary>
	public class EquippedLooks
	{
		/// <summary>
		/// Payload of Changes: which shape slot changed and its new looks id.
		/// </summary>
		public class ChangeInfo
		{
			public readonly int looks_id;
			public readonly LooksType type;

			public ChangeInfo (LooksType type, int looks_id)
			{
				this.type = type;
				this.looks_id = looks_id;
			}
		}

		/// <summary>
		/// Payload of ColorChanges: which color slot changed and its new color id.
		/// </summary>
		public class ColorChangeInfo
		{
			public readonly LooksType type;
			public readonly int color_id;

			public ColorChangeInfo (LooksType type, int color_id)
			{
				this.type = type;
				this.color_id = color_id;
			}
		}

		// デフォルト値
		public const int DefaultHairColor = 1;
		public const int DefaultEyeColor = 17;
		public const int DefaultSkinColor = 34;
		public const int DefaultEyeBrow = 1030001;
		public const int DefaultEyeBoy = 2010003;
		public const int DefaultEyeGirl = 2020001;
		public const int DefaultMouth = 3030001;
		public const int DefaultHairBoy = 4030001;
		public const int DefaultHairGirl = 4030018;

		/// <summary>
		/// Compared with Gender.Male in Default; any other value gets the girl defaults.
		/// </summary>
		public int sex;
		/// <summary>
		/// Raw color ids; writing these directly bypasses ColorChanges, unlike the HairColor,
		/// EyeColor and SkinColor properties.
		/// </summary>
		public int hair_color;
		public int eye_color;
		public int skin_color;

		Subject<ChangeInfo> changes = new Subject<ChangeInfo> ();
		public IObservable<ChangeInfo> Changes {
			get {
				return changes.AsObservable ();
			}
		}

		Subject<ColorChangeInfo> colorChanges = new Subject<ColorChangeInfo> ();
		public IObservable<ColorChangeInfo> ColorChanges {
			get {
				return colorChanges.AsObservable ();
			}
		}

		int _hair;
		public int hair {
			get {
				return _hair;
			}
			set {
				_hair = value;
				FireShapeEvent (LooksType.Hair, _hair);
			}
		}
		int _eyebrow;
		public int eyebrow {
			get {
				return _eyebrow;
			}
			set {
				_eyebrow = value;
				FireShapeEvent (LooksType.Eyebrow, _eyebrow);
			}
		}
		int _eye;
		public int eye {
			get {
				return _eye;
			}
			set {
				_eye = value;
				FireShapeEvent (LooksType.Eye, _eye);
			}
		}
		int _mouth;
		public int mouth {
			get {
				return _mouth;
			}
			set {
				_mouth = value;
				FireShapeEvent (LooksType.Mouth, _mouth);
			}
		}

		public LooksColor EyeColor {
			get {
				return LooksColor.Get (eye_color);
			}
			set {
				eye_color = value.color_id;
				FireColorEvent (LooksType.EyeColor, eye_color);
			}
		}

		public LooksColor HairColor {
			get {
				return LooksColor.Get (hair_color);
			}
			set {
				hair_color = value.color_id;
				FireColorEvent (LooksType.HairColor, hair_color);
			}
		}

		public LooksColor SkinColor {
			get {
				return LooksColor.Get (skin_color);
			}
			set {
				skin_color = value.color_id;
				FireColorEvent (LooksType.SkinColor, skin_color);
			}
		}

		public EquippedLooks ()
		{
		}

		/// <summary>
		/// Builds a new look from the default ids, picking eye and hair by sex. The subjects have
		/// no subscribers yet, so the events raised by these setters reach no one.
		/// </summary>
		public static EquippedLooks Default (int sex)
		{
			var looks = new EquippedLooks ();
			looks.sex = sex;
			looks.HairColor = LooksColor.Get (DefaultHairColor);
			looks.SkinColor = LooksColor.Get (DefaultSkinColor);
			looks.EyeColor = LooksColor.Get (DefaultEyeColor);
			looks.eyebrow = DefaultEyeBrow;
			looks.eye = looks.sex == Gender.Male ? DefaultEyeBoy : DefaultEyeGirl;
			looks.mouth = DefaultMouth;
			looks.hair = looks.sex == Gender.Male ? DefaultHairBoy : DefaultHairGirl;
			return looks;
		}

		/// <summary>
		/// Hashtableから生成
		/// </summary>
		/// <returns>The object.</returns>
		/// <param name="hash">Hash.</param>
		public static EquippedLooks HashToObject (Hashtable hash)
		{
			// Shape ids go through their property setters and colors into the raw fields, so only
			// shape events are raised, and only on an instance nobody has subscribed to yet. Every
			// key must be present and hold a boxed int.
			return new EquippedLooks () {
				sex = (int)hash ["sex"],
				hair = (int)hash ["hair"],
				eyebrow = (int)hash ["eyebrow"],
				eye = (int)hash ["eye"],
				mouth = (int)hash ["mouth"],
				eye_color = (int)hash ["eye_color"],
				hair_color = (int)hash ["hair_color"],
				skin_color = (int)hash ["skin_color"],
			};
		}
		public static EquippedLooks DictionaryToObject (Dictionary<string, object> hash)
		{
			// Each value is parsed from its string form, so boxed integers and numeric strings are
			// both accepted; a missing key throws.
			return new EquippedLooks () {
				sex = int.Parse(hash ["sex"].ToString()),
				hair = int.Parse(hash ["hair"].ToString()),
				eyebrow = int.Parse(hash ["eyebrow"].ToString()),
				eye = int.Parse(hash ["eye"].ToString()),
				mouth = int.Parse(hash ["mouth"].ToString()),
				eye_color = int.Parse(hash ["eye_color"].ToString()),
				hair_color = int.Parse(hash ["hair_color"].ToString()),
				skin_color = int.Parse(hash ["skin_color"].ToString()),
			};

		}

		/// <summary>
		/// 複製
		/// </summary>
		/// <returns>The copy.</returns>
		public EquippedLooks Copy ()
		{
			// Round trip through ToHash and HashToObject: the copy gets the same ids but its own
			// subjects, so no subscription carries over.
			return HashToObject (ToHash ());
		}

		public int GetLooksIdByLooksType (LooksType type)
		{
			switch (type) {
			case LooksType.Eye:
				return eye;
			case LooksType.Eyebrow:
				return eyebrow;
			case LooksType.Mouth:
				return mouth;
			case LooksType.Hair:
				return hair;
			}
			// Color types and any other value give 0.
			return 0;
		}

		public bool SetLooksIdByLooksType (LooksType type, int looks_id)
		{
			switch (type) {
			case LooksType.Eye:
				eye = looks_id;
				break;
			case LooksType.Eyebrow:
				eyebrow = looks_id;
				break;
			case LooksType.Mouth:
				mouth = looks_id;
				break;
			case LooksType.Hair:
				hair = looks_id;
				break;
			}

			// Always true; types other than the four shapes change nothing.
			return true;
		}

		public void Equip (int looks_id)
		{
			// The slot is taken from the looks master, so the id alone decides which slot is
			// replaced.
			Looks shapeLooks = Looks.Get (looks_id);
            SetLooksIdByLooksType (shapeLooks.looks_type, looks_id);
        }

		public int GetColorIdByLooksType (LooksType type)
		{
			switch (type) {
			case LooksType.SkinColor:
				return skin_color;
			// Shape types Eye and Hair map to their color ids, so a caller can ask by either the
			// shape or the color type.
			case LooksType.Eye:
			case LooksType.EyeColor:
				return eye_color;
			case LooksType.Hair:
			case LooksType.HairColor:
				return hair_color;
			}
			return 0;
		}

		public bool SetColor (LooksColor newColor)
		{
			// The slot comes from the color's own looks_type; other types change nothing and still
			// return true.
			switch (newColor.looks_type) {
			case LooksType.HairColor:
				HairColor = newColor;
				break;
			case LooksType.EyeColor:
				EyeColor = newColor;
				break;
			case LooksType.SkinColor:
				SkinColor = newColor;
				break;
			}
			return true;
		}

		void FireShapeEvent (LooksType type, int new_looks_id)
		{
			changes.OnNext (new ChangeInfo (type, new_looks_id));
		}

		void FireColorEvent (LooksType type, int new_color_id)
		{
			colorChanges.OnNext (new ColorChangeInfo (type, new_color_id));
		}

		/// <summary>
		/// This Looksと newLooksとの差額を返すメソッド
		/// </summary>
		/// <param name="newLooks">New looks.</param>
		public int GetNeedDiamondToEsthetic (EquippedLooks newLooks)
		{
			EquippedLooks currentLooks = this;
			int needDiamond = 0;
			// A sex change costs a flat 200 and ignores all other differences. Otherwise each
			// changed part adds the diamond_cnt of the new entry; if only hair and eye_color
			// differ, with counts 30 and 10, the result is 40.
			if (newLooks.sex != currentLooks.sex) {
				needDiamond += 200;//Defaultっぽいし200固定で
			} else {
				if (newLooks.hair != currentLooks.hair) {
					needDiamond += Looks.Get (newLooks.hair).diamond_cnt;
				}
				if (newLooks.hair_color != currentLooks.hair_color) {
					needDiamond += LooksColor.Get (newLooks.hair_color).diamond_cnt;
				}
				if (newLooks.skin_color != currentLooks.skin_color) {
					needDiamond += LooksColor.Get (newLooks.skin_color).diamond_cnt;
				}
				if (newLooks.eye != currentLooks.eye) {
					needDiamond += Looks.Get (newLooks.eye).diamond_cnt;
				}
				if (newLooks.eye_color != currentLooks.eye_color) {
					needDiamond += LooksColor.Get (newLooks.eye_color).diamond_cnt;
				}
				if (newLooks.eyebrow != currentLooks.eyebrow) {
					needDiamond += Looks.Get (newLooks.eyebrow).diamond_cnt;
				}
				if (newLooks.mouth != currentLooks.mouth) {
					needDiamond += Looks.Get (newLooks.mouth).diamond_cnt;
				}
			}
			return needDiamond;
		}

		public RequestObject Esthetic (EquippedLooks newLooks)
		{
			// The new look is applied locally before the request is sent, not on reply. The shape
			// setters raise Changes here, but colors are written to raw fields and raise no
			// ColorChanges.
			sex = newLooks.sex;
			hair = newLooks.hair;
			eyebrow = newLooks.eyebrow;
			eye = newLooks.eye;
			mouth = newLooks.mouth;
			hair_color = newLooks.hair_color;
			eye_color = newLooks.eye_color;
			skin_color = newLooks.skin_color;

			var ro = API.LooksChange (sex, hair, eyebrow, eye, mouth, skin_color, eye_color, hair_color);
			// On reply the diamond amount from the response is deducted, and the sound plays only
			// when ConsumeDiamond returns true. The request object is returned so callers can
			// subscribe too.
			ro.Subscribe (r => {
                var data = new DiamondSub (r.GetJson ());
				if (Singleton<User>.Instance.ConsumeDiamond (data)) {
					SoundManager.Instance.PlaySE ("Sounds/Common/SE/25");
				}
			});
			return ro;
		}

		public Hashtable ToHash ()
		{
			Hashtable hashtable = new Hashtable ();
			hashtable.Add ("sex", sex);
			hashtable.Add ("hair", hair);
			hashtable.Add ("eyebrow", eyebrow);
			hashtable.Add ("eye", eye);
			hashtable.Add ("mouth", mouth);
			hashtable.Add ("eye_color", eye_color);
			hashtable.Add ("hair_color", hair_color);
			hashtable.Add ("skin_color", skin_color);
			return hashtable;
		}

		public override string ToString ()
		{
			return string.Format ("[EquippedLooks: eyebrow={0}, eye={1}, mouth={2}, eye_color={3}, hair_color={4}, skin_color={5}]", eyebrow, eye, mouth, EyeColor, HairColor, SkinColor);
		}
	}
}
