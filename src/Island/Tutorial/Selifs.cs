/*
 * Holds the tutorial guide's scripted dialogue as static data, with no logic of its own. Each
 * nested class groups the lines for one prologue stage, for a feature explanation, or for a screen
 * counter: Navi arrays plus a few const mission strings. Each Navi pairs either a literal text or
 * a CTips.Tips value with a Bird.Anime pose, and a few entries carry only Anime.SameAsBefore and
 * no text. Text uses \r\n to break a bubble into lines, mostly three at most, and bracketed
 * six-digit hex tags closed by [-] to mark spans. Several sentences continue from one entry into
 * the next, so the order inside each array is part of the text itself.
 */
using UnityEngine;
using static Island.Tutorial.Bird;

namespace Island.Tutorial
{
	/// <summary>
	/// The outer class only nests the dialogue groups. The using static on Bird lets Anime be
	/// written unqualified, so Anime.X and Bird.Anime.X below name the same values.
	/// </summary>
	public static class Selifs
	{
		/// <summary>
		/// Opening monologue, made only of literal entries, with none from CTips.Tips and no
		/// SameAsBefore. The last of its twelve entries is the request for the player's name, so
		/// lines added after it would come after that question.
		/// </summary>
		public static class Question
		{
			public static readonly Navi[] selif = {
				new Navi ("ようこそ\r\n『トゥモローアイランド』\r\nへ！", Anime.SuperHappy),
				new Navi ("おどろいた？　ボクは\r\n『トゥモローアイランド』\r\nの案内役さ！", Anime.Pointing),
				new Navi ("キミがこの無人島で\r\n生活してみたい人かな？", Anime.Normal),
				new Navi ("どうしたの？\r\nキョロキョロして", Anime.Normal),
				new Navi ("見ての通り\r\nここにあるのは\r\n美しい自然だけ", Anime.Pointing),
				new Navi ("なにせ無人島だからね！", Anime.Happy),
				new Navi ("木を集めて家を建てたり\r\n畑をたがやして\r\n作物を育てたり", Anime.Happy),
				new Navi ("無人島を歩き回るだけでも\r\n楽しいよ！", Anime.Happy),
				new Navi ("キミは　これから\r\n自由気ままな\r\n無人島生活を楽しめるんだ", Anime.SuperHappy),
				new Navi ("そんなこと言われても\r\n何をすればいいか\r\nわからないって？", Anime.Normal),
				new Navi ("大丈夫！　心配しないで\r\nそのために案内役の\r\nボクがいるんだから！", Anime.Happy),
				new Navi ("まずは\r\nキミの名前を教えてよ！", Anime.Pointing)
			};
		}

		/// <summary>
		/// First field stage of the prologue. It holds a gate mission line, then sets for the
		/// intro, the boar encounter, pointing to the goal, turning back near the start, and the
		/// item pickups. itemone, itemtwo and itemthree name the branch, the straw and the hemp in
		/// that order, and only the third ends by urging the player on, so they read as a
		/// first-to-third pickup sequence.
		/// </summary>
		public static class Quest1
		{
			//ゲートのミッション文章
			public const string mission1 = "プロローグ 落ちているものを拾いながら" +
				"[ff0000]ゴールを目指そう！";

			//クエスト1が始まってすぐ
			public static readonly Navi[] intro = {
				new Navi ("無人島で生活するなら", Anime.Normal),
				new Navi ("家や畑をつくるための\r\nキャンプの場所を\r\n探さないとね", Anime.Pointing),
				new Navi ("さっそく\r\nキャンプをつくるために\r\n最高の場所を探しに行こう", Anime.SuperHappy)
			};
			//イノシシ出会った！
			public static readonly Navi[] inoshishi = {
				new Navi ("うわぁ！危ないなぁ……\r\nキャンプをつくるなら\r\n[ff0000]安全な場所[-]じゃないと！", Anime.Shocked),
				new Navi ("[ff0000]危険な動物[-]が\r\nいないところを探そう！", Anime.Pointing)
			};
			//ゴールを示す
			public static readonly Navi[] suggestgoal = {
				new Navi ("あ！　あの道の先に\r\n安全な場所が\r\nあるかもしれないよ？", Anime.Pointing),
				new Navi ("あの道の先に行ってみようよ！", Anime.Pointing),
				new Navi (CTips.Tips.Operation, Anime.Pointing),
			};

			//スタート地点近くでイベント発生時
			public static readonly Navi[] onstartgate = {
				new Navi ("今は戻っても\r\nしょうがないから\r\nこの[ff0000]道の先を目指そう！", Anime.SuperHappy),
			};

			//上でアイテムの説明をしていない時に出す
			public static readonly Navi[] preitempickup = {
				new Navi ("あ！　何か落ちているよ", Anime.Normal),
				new Navi ("無人島には\r\n色々なものが\r\n落ちているよ", Anime.Normal),
				new Navi ("拾ったものを使って\r\nキャンプで何か\r\nつくれるかもしれないから", Anime.Normal),
				new Navi ("どんどん拾っていこう！", Anime.Normal),
				new Navi (CTips.Tips.ItemGet, Anime.Pointing),
			};

			//上でアイテムの説明をしている時に出す
			public static readonly Navi[] itemone = {
				new Navi ("これは[00ff04]木の枝[-]だね！\r\n他のものと組み合わせれば\r\n何か作れるかも！", Anime.Happy),
				new Navi ("他にも何か\r\n落ちてないかな？", Anime.Pointing),
			};

			//上でアイテムの説明をしている時に出す
			public static readonly Navi[] itemtwo = {
				new Navi ("やったね！\r\n[00ff04]ワラ[-]を拾ったよ！", Anime.Pointing),
				new Navi ("何か他に落ちてるものを\r\n[ff0000]組み合わせて[-]\r\n[ff0000]何か作れそう[-]だよ！", Anime.Happy),
			};

			//上でアイテムの説明をしている時に出す
			public static readonly Navi[] itemthree = {
				new Navi ("[00ff04]麻[-]を拾ったよ！", Anime.Pointing),
				new Navi ("何か他のものと\r\n組み合わせれば\r\nきっといいものが作れるよ！", Anime.Happy),
				new Navi ("さぁ！先を急ごう！", Anime.Happy),
			};

			/// <summary>
			/// Uses CTips.Tips.GateInfo in place of a literal, in the same way as the tip entries
			/// in suggestgoal and preitempickup.
			/// </summary>
			public static readonly Navi[] aroundGate = {
				new Navi (CTips.Tips.GateInfo, Anime.Pointing),
			};
		}

		/// <summary>
		/// Camp-building stage of the prologue. It runs from finding the camp site, through making
		/// the straw mat, trading diamonds for coins and speeding up construction, to the level-up
		/// afterward.
		/// </summary>
		public static class Koya1
		{
			/// <summary>
			/// The tag colours follow a pattern across the file: [0800ff] marks things built at
			/// camp, [00ff04] marks things picked up or eaten, and [ff0000] marks general emphasis.
			/// </summary>
			public const string mission1 = "プロローグ キャンプに[0800ff]ワラのござ[-]をつくろう！";

			/// <summary>
			/// The fourth and fifth entries name the straw mat as the thing to build, which
			/// kensetsugamen and hitsuyou then walk through.
			/// </summary>
			public static readonly Navi[] hajimari = {
				new Navi ("やったね！　とっても\r\nいい場所を見つけたよ！", Anime.SuperHappy),
				new Navi ("さっそく\r\nここをキャンプにしよう！", Anime.Happy),
				new Navi ("まずは拾ってきた物を\r\nおいておく場所や\r\n寝るための家がほしいね", Anime.Happy),
				new Navi ("今持っているもので\r\nつくれるものは…\r\n[0800ff]ワラのござ[-]がつくれるよ！", Anime.Normal),
				new Navi ("さっき拾ったもので\r\n[0800ff]ワラのござ[-]を\r\nつくってみよう！", Anime.Pointing),
			};
			/// <summary>
			/// The first entry is split by + across two source lines, and the pieces join into one
			/// bubble with the \r\n breaks kept.
			/// </summary>
			public static readonly Navi[] kensetsugamen = {
				new Navi ("ここで\r\nキャンプに[ff0000]つくりたいものを[-]" +
					"\r\n[ff0000]選んで[-]ね！", Anime.Happy),
				new Navi ("今は　[0800ff]ワラのござ[-]を\r\n選んでみよう！", Anime.Pointing),
			};
			/// <summary>
			/// The SameAsBefore entry has no text and sits between the rule that building needs
			/// materials and coins and the remark that the materials are already at hand.
			/// </summary>
			public static readonly Navi[] hitsuyou = {
				new Navi ("キャンプに[ff0000]何か建てる時は[-]\r\n[ff0000]材料とコインが[-]\r\n" +
					"[ff0000]必要[-]だよ！", Anime.Normal),
				new Navi (Bird.Anime.SameAsBefore),
				new Navi ("ちょうど拾ったもので\r\n材料がそろってるね！",
					Anime.Normal),
				new Navi ("コインがない？\r\nそんな時は[ff0000]ダイヤを使おう！[-]",
					Anime.SuperHappy),
			};
			/// <summary>
			/// Each of the three text entries is built from three + pieces, one per displayed line.
			/// The set ends with a text-less SameAsBefore entry.
			/// </summary>
			public static readonly Navi[] coinkounyuu = {
				new Navi ("ここでは[ff0000]ダイヤを[-]" +
					"\r\n[ff0000]コインと交換[-]することが" +
					"\r\nできるよ！", Anime.Pointing),
				new Navi ("[ff0000]ダイヤ[-]はコインと交換する" +
					"\r\n以外にも色々な使い道が" +
					"\r\nあって[ff0000]とっても便利[-]なんだ",
					Anime.Normal),
				new Navi ("さぁ　ボクが" +
					"\r\n[ff0000]ダイヤ[-]をあげるから" +
					"\r\n[ff0000]コインと交換してみて！",
					Anime.Pointing),
				new Navi (Bird.Anime.SameAsBefore)
			};
			/// <summary>
			/// Both entries come from CTips.Tips values about moving a building, and neither is a
			/// literal.
			/// </summary>
			public static readonly Navi[] onkensetsuandcomebacktocamp = {
				new Navi(CTips.Tips.MovingBuilding, Anime.Normal),
				new Navi(CTips.Tips.MovingBuildingAttention, Anime.Normal),
			};

			/// <summary>
			/// Explains that building always takes time and that diamonds can shorten it. The last
			/// entry asks the player to spend the diamond on this build.
			/// </summary>
			public static readonly Navi[] kensetsukaishi = {
				new Navi ("何かをつくる時には" +
					"\r\n[ff0000]必ず時間がかかるよ", Anime.Normal),
				new Navi ("時間を短くして" +
					"\r\n早くつくりたい時にも" +
					"\r\n[ff0000]ダイヤ[-]が便利なんだ！", Anime.Normal),
				new Navi ("さっそく" +
					"\r\nこの[ff0000]ダイヤ[-]をつかってみて", Anime.Pointing)
			};

			/// <summary>
			/// A single bubble that confirms the straw mat was built from the gathered materials.
			/// </summary>
			public static readonly Navi[] afterkensetsu = {
				new Navi ("やったね！" +
					"\r\n[ff0000]拾った材料を使って[-]" +
					"\r\n[0800ff]ワラのござ[-]ができたよ！",
					Anime.SuperHappy)
			};

			/// <summary>
			/// The first and third text entries are separated by a SameAsBefore entry. The closing
			/// entry turns the player toward exploring around the camp.
			/// </summary>
			public static readonly Navi[] afterlevelup = {
				new Navi ("島で[ff0000]何かをするたびに[-]" +
					"\r\nキミはどんどん" +
					"\r\n[ff0000]成長していくよ！",
					Anime.Normal),
				new Navi (Bird.Anime.SameAsBefore),
				new Navi ("色んなことに挑戦して" +
					"\r\n[ff0000]できることを[-]" +
					"\r\n[ff0000]どんどん増やしていこう！",
					Anime.Happy),
				new Navi ("キャンプの場所も" +
					"\r\n見つけたし　もう少し" +
					"\r\nまわりを調べてみようよ！",
					Anime.SuperHappy)
			};
		}

		/// <summary>
		/// Stamina stage of the prologue. It has two gate mission texts, then sets for the stamina
		/// rules, eating the giant coconut, camera controls, the sweet potato pickup, and gathering
		/// items before returning to camp.
		/// </summary>
		public static class Yashinomi
		{			
			//ゲートのミッション文章
			public const string mission1 = "プロローグ 『草原』を歩いて色々　探してみよう！";
			/// <summary>
			/// Kept apart from mission1 because this text is for the return leg: picking items up
			/// while heading back to the start point.
			/// </summary>
			public const string mission2 = "プロローグ 落ちている物を拾いながら[ff0000]" +
				"スタート地点に戻ろう！";

			//スタミナの説明
			//スタート地点ですぐに
			public static readonly Navi[] sugu = {
				new Navi("探索中に[ff0000]歩いたり[-]\r\n落ちてるものを" +
					"[ff0000]拾うと", Anime.Normal),
				new Navi ("[ff0000]スタミナが減っていくよ[-]\r\nスタミナはいつでも" +
					"\r\n気にしておいてね", Anime.Pointing),
				new Navi (Bird.Anime.SameAsBefore)
			};
			//拾ったものを落とす説明
			public static readonly Navi[] staminaone = {
				new Navi ("スタミナが減ってきたよ！\r\n" +
					"[ff0000]スタミナがなくなると", Anime.Normal),
				new Navi ("[ff0000]拾ったアイテムを[-]" +
					"\r\n[ff0000]全部　落としちゃう[-]から" +
					"\r\n気をつけてね！", Anime.Normal),
				new Navi ("スタミナは食べものを\r\n食べると回復するよ！", Anime.Normal),
				new Navi ("あ！　あそこに\r\n[00ff04]特大ヤシの実[-]が\r\n" +
					"落ちているよ！", Anime.Pointing),
				new Navi ("拾って食べてみよう！", Anime.SuperHappy),
			};
			/// <summary>
			/// Shorter variant of staminaone. It repeats that set's last two entries word for word
			/// but opens with a near-empty stamina warning instead of the stamina rules.
			/// </summary>
			public static readonly Navi[] staminatwoandafter = {
				new Navi ("[ff0000]スタミナが[-]\r\n[ff0000]なくなりそうだよ！" +
					"\r\n何か食べられるものは…[-]",  Anime.Shocked),
				new Navi ("あ！　あそこに\r\n[00ff04]特大ヤシの実[-]が\r\n" +
					"落ちているよ！", Anime.Pointing),
				new Navi ("拾って食べてみよう！", Anime.SuperHappy),
			};
			/// <summary>
			/// A one-entry array wrapping the CTips.Tips.EatFoodQuest tip, so it has the same
			/// Navi[] shape as the longer sets.
			/// </summary>
			public static readonly Navi[] yashinomipickup = { new Navi (CTips.Tips.EatFoodQuest, Anime.Pointing) };

			/// <summary>
			/// By its text this set is for stamina already at zero, and both entries send the
			/// player to the coconut.
			/// </summary>
			public static readonly Navi[] exhausted = {
				new Navi ("大変だ！\r\n[ff0000]スタミナがなくなっちゃったよ", Anime.Shocked),
				new Navi ("急いで\r\n[00ff04]特大ヤシの実[-]を\r\n食べよう！", Anime.Normal),
			};
			/// <summary>
			/// After the point that standing still costs no stamina, the third and fourth entries
			/// teach pinch to zoom and dragging the camera mark to look around.
			/// </summary>
			public static readonly Navi[] afteryahinomieat = {
				new Navi ("歩かずに\r\n[ff0000]立ち止まっている時は[-]\r\n" +
					"[ff0000]スタミナが減らないよ", Anime.Normal),
				new Navi ("どっちに進むか迷った時は\r\n立ち止まって" +
					"\r\nゆっくり考えよう！", Anime.Happy),
				new Navi ("[ff0000]二本の指を画面にのせて[-]" +
					"\r\n[ff0000]開いたり　閉じたり[-]すると" +
					"\r\n近くや遠くを見れるし", Anime.Pointing),
				new Navi ("[ff0000]下のカメラマークを[-]" +
					"\r\n[ff0000]左右に動かす[-]と" +
					"\r\n辺りを見まわせるよ！", Anime.Pointing),
			};

			//アイテム拾った時の説明が一回目
			//アイテムは - 下記さつまいも
			public static readonly Navi[] satsumaimopickup = {
				new Navi ("やったね！\r\n[00ff04]サツマイモ[-]を\r\n" +
					"見つけたよ！", Anime.SuperHappy),
				new Navi ("畑があれば\r\n[00ff04]サツマイモ[-]を増やせるかも！", Anime.Happy),
				new Navi ("このままじゃ\r\n食べることもできないし" +
					"\r\nキャンプに持って帰ろう！", Anime.Pointing),
				new Navi (Bird.Anime.SameAsBefore),
				new Navi ("[ff0000]入り口から[-]" +
					"\r\n[ff0000]キャンプに戻ると[-]",  Anime.Normal),
				new Navi ("[ff0000]拾ったものを[-]" +
					"\r\n[ff0000]持って帰ることが[-]" +
					"\r\n[ff0000]できるよ[-]",  Anime.Happy),
				new Navi ("[ff0000]今は小さいリュックだから[-]" +
					"\r\nあんまり\r\n持って帰れないけど",  Anime.Normal),
				new Navi ("[ff0000]スタミナがなくなる前に[-]" +
					"できるだけリュックを" +
					"\r\nいっぱいにして",  Anime.Happy),
				new Navi ("[ff0000]入り口から[-]" +
					"\r\n[ff0000]キャンプに戻ろう！[-]",  Anime.SuperHappy),
			};

			/// <summary>
			/// Two entries that urge the player to pick up what is lying around before going back
			/// to camp.
			/// </summary>
			public static readonly Navi[] ochiteruyo = {
				new Navi ("何か落ちているよ！\r\nキャンプで" +
					"\r\n[ff0000]役に立つかもしれない[-]から",  Anime.Happy),
				new Navi ("キャンプに戻る前に" +
					"\r\n落ちている物を" +
					"\r\n拾っておこう！",  Anime.SuperHappy),
			};

			/// <summary>
			/// Three entries in which the guide says it picked things up in the player's place. The
			/// trailing comma after the last element is allowed by C#.
			/// </summary>
			public static readonly Navi[] selifItemAgeru = {
				new Navi ("他にも\r\nこんなものが落ちてたよ！" ,  Anime.Pointing),
				new Navi ("落ちているものを" +
					"\r\n見つけたら　なるべく" +
					"\r\n拾っていこう！" ,  Anime.Pointing),
				new Navi ("今回は代わりに" +
					"\r\nボクが拾ってきたよ！" ,  Anime.Normal),

			};

			/// <summary>
			/// By its text this set stops the player at the goal while more items remain, and asks
			/// them to collect everything before returning.
			/// </summary>
			public static readonly Navi[] goalwithoutitem = {
				new Navi ("ちょっと待って！" +
					"\r\n[ff0000]他にも拾えるものが[-]" +
					"\r\n[ff0000]ありそう[-]だよ",  Anime.Pointing),
				new Navi ("せっかくだし" +
					"\r\n[ff0000]全部　拾ってから[-]" +
					"\r\n[ff0000]キャンプに戻ろうよ！",  Anime.Happy),
			};
		}
		/// <summary>
		/// Back-at-camp stage with three missions numbered from 0: upgrading the straw mat,
		/// changing clothes, and taking presents from the gift box. The dialogue sets follow that
		/// order and end with the dream book.
		/// </summary>
		public static class Koya3
		{
			public const string mission0 = "プロローグ" +
				"　[0800ff]ワラのござ[-]をアップグレードしよう！";
			public const string mission1 = "プロローグ 服を着替えよう！";
			public const string mission2 = "プロローグ" +
				" ギフトボックスからプレゼントを受け取ろう！";

			/// <summary>
			/// The fourth and fifth entries name the upgrade from straw mat to grass hut. The last
			/// entry tells the player to long-press the straw mat.
			/// </summary>
			public static readonly Navi[] hajimari = {
				new Navi ("お疲れ様！\r\n無事　キャンプに" +
					"\r\n戻ってこれたね", Anime.SuperHappy),
				new Navi("[ff0000]リュックの中のものは[-]" +
					"\r\n[ff0000]全部　倉庫に入る[-]から" +
					"\r\n安心してね！", Anime.Pointing),
				new Navi ("リュックの中のものを" +
					"\r\n倉庫に入れたし　さっそく" +
					"\r\n拾ってきた材料を使って", Anime.Normal),
				new Navi ("[0800ff]ワラのござ[-]を" +
					"\r\n[0800ff]草の小屋[-]にしてみよう！", Anime.Happy),
				new Navi ("[0800ff]ワラのござ[-]を長押し　してみて！",
					Anime.Pointing),
			};
			/// <summary>
			/// Mixes literal text with CTips.Tips.KoyaUp in the middle. The final two entries hand
			/// over clothes, which leads into the avatar sets below.
			/// </summary>
			public static readonly Navi[] afterupgrade = {
				new Navi ("すごいや！\r\nこれでグッスリ眠れるね！", Anime.SuperHappy),
				new Navi ("[ff0000]小屋を[-]" +
					"\r\n[ff0000]アップグレード[-]すると", Anime.SuperHappy),
				new Navi ("[ff0000]リュックを[-]" +
					"\r\n[ff0000]大きくすることが[-]" +
					"\r\n[ff0000]できるようになるよ",
					Anime.SuperHappy),
				new Navi ( CTips.Tips.KoyaUp, Anime.Pointing),
				new Navi ("小屋もできたし" +
					"\r\n無人島で生活する準備は" +
					"\r\nバッチリだね！", Anime.Normal),
				new Navi ("これはボクからの" +
					"\r\nプレゼント！", Anime.Happy),
				new Navi ("いくつか服を" +
					"\r\n用意したから" +
					"\r\nさっそく着替えてみて！",
					Anime.SuperHappy),
			};

			/// <summary>
			/// A single entry saying that the avatar button is reached by opening the hut.
			/// </summary>
			public static readonly Navi[] preavatar = {
				new Navi ("服を着替えたいときは" +
					"\r\n小屋をひらいて" +
					"\r\nアバターボタンを押してね",
					Anime.SuperHappy),
			};
			/// <summary>
			/// The third entry ties making more clothes to the loom, marked in the building colour.
			/// </summary>
			public static readonly Navi[] avatar = {
				new Navi ("ここでは" +
					"\r\n[ff0000]服やアクセサリーを[-]" +
					"\r\n[ff0000]着替えることができるよ！",
					Anime.Pointing),
				new Navi ("着替えたい服を選んで" +
					"\r\n自由にコーディネート" +
					"\r\nしてみてね！",
					Anime.Normal),
				new Navi ("[0800ff]はたおり機[-]があれば" +
					"\r\n他にもいろいろ[ff0000]服が[-]" +
					"\r\n[ff0000]作れるようになるよ！",
					Anime.Pointing),
			};
			/// <summary>
			/// The second and third entries are one sentence, and the last entry points to the gift
			/// box that mission2 names.
			/// </summary>
			public static readonly Navi[] comebackfromavatar = {
				new Navi ("着替えはバッチリかな？", Anime.Normal),
				new Navi ("キミがすぐに無人島を" +
					"\r\n楽しめるように", Anime.Normal),
				new Navi ("他にもいくつか" +
					"\r\nプレゼントをあげるよ", Anime.Normal),
				new Navi ("[ff0000]ギフトボックスから受け取ってね！[-]",
					Anime.SuperHappy),
			};
			/// <summary>
			/// This is the stage's longest set, with two text-less SameAsBefore entries. Entries
			/// five and six are one sentence, and so are entries seven to nine, so dropping or
			/// moving one of them alone would cut a sentence apart.
			/// </summary>
			public static readonly Navi[] yumebook = {
				new Navi ("プレゼントは" +
					"\r\n受け取れたかな？", Anime.Happy),
				new Navi ("最後に" +
					"\r\nとっておきのプレゼント", Anime.Pointing),
				new Navi ("[ff0000]夢ブック[-]をキミにあげるよ！", Anime.Pointing),
				new Navi (Bird.Anime.SameAsBefore),
				new Navi ("この夢ブックには" +
					"\r\n『トゥモローアイランド』" +
					"\r\nで叶えられる", Anime.Happy),
				new Navi ("たくさんの夢が" +
					"\r\nつまっているんだ！", Anime.Happy),
				new Navi ("[ff0000]夢ブックに書かれた夢を[-]" +
					"\r\n[ff0000]叶えていくと", Anime.Happy),
				new Navi ("[ff0000]どんどん大きな夢が[-]" +
					"\r\n[ff0000]叶えられる[-]ように" +
					"\r\nなって",
					Anime.Happy),
				new Navi ("キミが望む" +
					"\r\n夢の無人島生活が" +
					"\r\n実現していくんだ！",
					Anime.Happy),
				new Navi ("キミの夢を叶えるために" +
					"\r\n[ff0000]夢ブックを大切にしてね！",
					Anime.SuperHappy),
				new Navi (Bird.Anime.SameAsBefore),
				new Navi ("さぁ！" +
					"\r\nさっそく[ff0000]夢ブックを開いて[-]" +
					"\r\n[ff0000]夢を叶えていこう！",
					Anime.SuperHappy)
			};


		}

		/// <summary>
		/// Standalone explanations of individual features rather than a stage sequence. Several are
		/// a single CTips.Tips entry wrapped in an array, so every set keeps the same Navi[] shape.
		/// </summary>
		public static class KinouSetsumei
		{
			public static readonly Navi[] bassai = { new Navi (CTips.Tips.TreeCut, Anime.Pointing) };
			/// <summary>
			/// Opens with two tip entries. The two literal entries after them form one sentence
			/// warning that animal attacks drain a great deal of stamina.
			/// </summary>
			public static readonly Navi[] kari = {
				new Navi (CTips.Tips.AnimalGet, Anime.Pointing),
				new Navi (CTips.Tips.Kari, Anime.SuperHappy),
				new Navi ("動物に襲われると", Anime.Shocked),
				new Navi ("スタミナが\r\n[ff0000]すごく減っちゃう[-]から" +
					"\r\n気を付けてね", Anime.Shocked),
			};
			public static readonly Navi[] gousei = { new Navi (CTips.Tips.Gousei, Anime.Pointing) };
			public static readonly Navi[] seisan = { new Navi (CTips.Tips.FarmMake, Anime.Pointing) };
			/// <summary>
			/// Five entries build up to someone arriving at camp and end by asking the player to
			/// tap them and hear them out.
			/// </summary>
			public static readonly Navi[] npcnouhin = {
				new Navi ("ねぇねぇ　さっき" +
					"\r\nキャンプの近くで" +
					"\r\n人影を見た気がするんだ", Anime.Normal),
				new Navi ("もしかしたら" +
					"\r\nキミと同じように",
					Anime.Happy),
				new Navi ("他にも無人島生活を" +
					"\r\n楽しみたい人が" +
					"\r\nいるのかも",
					Anime.SuperHappy),
				new Navi ("うわさをすれば！" +
					"\r\n誰かキャンプに" +
					"\r\n来たみたいだよ？",
					Anime.SuperHappy),
				new Navi ("何か困ってるみたいだ" +
					"\r\n[ff0000]タップして[-]" +
					"\r\n[ff0000]話を聞いてあげよう！",
					Anime.Pointing),
			};
			/// <summary>
			/// Entries four to six split one instruction across three bubbles: how to reach a
			/// followed user's camp through the follow lists and the visit button.
			/// </summary>
			public static readonly Navi[] gomi = {
				new Navi ("[00ff04]ゴミ[-]ができちゃったね…",
					Anime.Confused),
				new Navi ("ふふふ…　ちょっと" +
					"\r\nイタズラしてみない？",
					Anime.Normal),
				new Navi ("[ff0000]フォローしている人の[-]" +
					"\r\n[ff0000]キャンプに行ってみようよ[-]",
					Anime.Happy),
				new Navi ("フォローしている人の" +
					"\r\nキャンプに行くには",
					Anime.Normal),
				new Navi ("フォロー・フォロワー" +
					"\r\n一覧からユーザーを選んで",
					Anime.Normal),
				new Navi ("「遊びに行く」を選んでみよう！",
					Anime.Pointing),
			};
			/// <summary>
			/// Literal entries come first and the CTips.Tips.Trush tip comes last.
			/// </summary>
			public static readonly Navi[] gomisute = {
				new Navi ("空いてるとこに" +
					"\r\n[00ff04]ゴミ[-]を置いていこう",
					Anime.SuperHappy),
				new Navi ("[00ff04]ゴミ[-]を置いてくなんて" +
					"\r\nひどいって？",
					Anime.Normal),
				new Navi ("大丈夫！　[00ff04]ゴミ[-]を[ff0000]掃除すると[-]" +
					"\r\n[ff0000]思いがけないものが[-]" +
					"\r\n[ff0000]手に入ったりするよ",
					Anime.SuperHappy),
				new Navi ("もしかしたら" +
					"\r\nすごいプレゼントに" +
					"\r\nなるかも！",
					Anime.Happy),
				new Navi ("さぁ　早く　早く" +
					"\r\n[00ff04]ゴミ[-]を置いてみて",
					Anime.SuperHappy),
				new Navi ( CTips.Tips.Trush, Anime.Pointing),
			};
			/// <summary>
			/// The counterpart of gomisute for finding trash left at one's own camp. It ends with
			/// the CTips.Tips.TrushClean tip.
			/// </summary>
			public static readonly Navi[] gomisouji = {
				new Navi ("あ！" +
					"\r\n[00ff04]ゴミ[-]が捨ててあるよ",
					Anime.Normal),
				new Navi ("まったく" +
					"\r\n他人のキャンプに" +
					"\r\n[00ff04]ゴミ[-]を捨てていくなんて…",
					Anime.Confused),
				new Navi ("…と言いたいところだけど",
					Anime.Happy),
				new Navi ("[00ff04]ゴミ[-]を[ff0000]掃除すると[-]" +
					"\r\nたまにだけど　[ff0000]良いものが[-]" +
					"\r\n[ff0000]見つかる時があるよ！",
					Anime.Happy),
				new Navi ("さっそく" +
					"\r\n[00ff04]ゴミ[-]を掃除してみて！",
					Anime.SuperHappy),
				new Navi ( CTips.Tips.TrushClean, Anime.Happy),
			};
			/// <summary>
			/// The second and third entries are one sentence: after a set time, tapping trash one
			/// has dumped yields items. The fourth and fifth entries are also one sentence.
			/// </summary>
			public static readonly Navi[] gomiokiniiku = {
				new Navi ("うんうん！ちゃんと" +
					"\r\n[00ff04]ゴミ[-]を捨てられたね！",
					Anime.SuperHappy),
				new Navi ("捨てた[00ff04]ゴミ[-]は" +
					"\r\n捨ててから[ff0000]一定時間が[-]" +
					"\r\n[ff0000]過ぎると[-]",
					Anime.Normal),
				new Navi ("キミが捨てた[00ff04]ゴミ[-]を" +
					"\r\nタップすると[ff0000]アイテムを" +
					"\r\n拾えるんだ！[-]",
					Anime.SuperHappy),
				new Navi ("キミが[00ff04]ゴミ[-]を" +
					"\r\n捨てた人の[0800ff]キャンプ[-]へ" +
					"\r\nこまめに遊びに行って",
					Anime.Normal),
				new Navi ("キミの捨てた[00ff04]ゴミ[-]が" +
					"\r\nどうなってるか" +
					"\r\nようすをみてみよう！",
					Anime.SuperHappy),
			};
			/// <summary>
			/// Three entries on choosing dreams from the dream book. The second and third together
			/// advise starting with easy ones.
			/// </summary>
			public static readonly Navi[] missionsentaku = {
				new Navi ("夢ブックから" +
					"\r\nやりたいことを選んで" +
					"\r\n夢を叶えていこう！",
					Anime.Happy),
				new Navi ("けれど" +
					"\r\n[ff0000]すぐに難しい夢は[-]" +
					"\r\n[ff0000]叶えられない[-]だろうから",
					Anime.Happy),
				new Navi ("まずは[ff0000]簡単なことから[-]" +
					"\r\n[ff0000]始めてみよう！[-]",
					Anime.SuperHappy)
			};
			/// <summary>
			/// The second and third entries are one sentence about earning coins by handing items
			/// to visitors.
			/// </summary>
			public static readonly Navi[] missioncategorykaihou = {
				new Navi ("コインを使って" +
					"\r\n新しい夢を　夢ブックに" +
					"\r\n書きくわえよう！",
					Anime.SuperHappy),
				new Navi ("コインはキャンプに" +
					"\r\nたずねてきた人に",
					Anime.Happy),
				new Navi ("アイテムを渡したりすると" +
					"\r\n増えていくよ！",
					Anime.Happy),
			};
			/// <summary>
			/// The five-minute disband time exists here only as text, carried across the fourth and
			/// fifth entries. Nothing in this file ties it to a value.
			/// </summary>
			public static readonly Navi[] roomsentaku = {
				new Navi ("ここでは　他の人と一緒に" +
					"\r\n探索に行くことができるよ",
					Anime.Happy),
				new Navi ("誰かのグループに" +
					"\r\n参加するのもいいし",
					Anime.Normal),
				new Navi ("自分でグループの" +
					"\r\nメンバーを" +
					"\r\n集めてもいいよ！",
					Anime.Normal),
				new Navi ("だけど　募集を始めてから" +
					"\r\n[ff0000]５分たつとグループは[-]" +
					"\r\n[ff0000]解散しちゃう[-]から",
					Anime.Pointing),
				new Navi ("気を付けてね！",
					Anime.Happy),
			};
			/// <summary>
			/// The four entries form two sentences: the first and second describe the map, and the
			/// third and fourth ask the player to complete it.
			/// </summary>
			public static readonly Navi[] worldmap = {
				new Navi ("ここでは" +
					"\r\n『トゥモローアイランド』" +
					"\r\nで",
					Anime.Happy),
				new Navi ("キミが[ff0000]行けるようになった場所[-]" +
					"\r\n[ff0000]がわかるよ[-]",
					Anime.Normal),
				new Navi ("夢ブックから" +
					"\r\n[ff0000]いろんな場所を探索して[-]",
					Anime.Normal),
				new Navi ("『トゥモローアイランド』" +
					"\r\nの地図を完成させよう！",
					Anime.Pointing),
			};
			/// <summary>
			/// One literal about enlarging the camp with a saw, followed by the
			/// CTips.Tips.TreeCutKyoten tip.
			/// </summary>
			public static readonly Navi[] campkakucyou = {
				new Navi ("やったね！　[ff0000]ノコギリがあれば[-]" +
					"\r\n邪魔な木を切って" +
					"\r\n[ff0000]キャンプを大きくできるよ",
					Anime.SuperHappy),
				new Navi (CTips.Tips.TreeCutKyoten, Anime.Happy)
			};
			/// <summary>
			/// The third and fourth entries are one sentence: tap a listed or searched user to
			/// visit their camp.
			/// </summary>
			public static readonly Navi[] followfollower = {
				new Navi ("ここでは" +
					"\r\nフォロー・フォロワーの" +
					"\r\n一覧が見れるよ",
					Anime.Normal),
				new Navi ("画面右上の検索ボタンから" +
					"\r\nまだ会ったことのない" +
					"\r\n他のユーザーを探せるよ！",
					Anime.SuperHappy),
				new Navi ("フォロー・フォロワー一覧や検索で" +
					"\r\n表示されるユーザーを" +
					"\r\nタップして",
					Anime.SuperHappy),
				new Navi ("他のユーザーのキャンプに" +
					"\r\n遊びに行ってみよう！",
					Anime.SuperHappy),
			};
			/// <summary>
			/// Three literal entries on changing the face, hair and skin colour, including items
			/// found only there.
			/// </summary>
			public static readonly Navi[] esthetic = {
				new Navi ("外見変更では" +
					"\r\n顔や髪形　肌の色を" +
					"\r\n変えることができるよ！"
					, Anime.Pointing),
				new Navi ("[ff0000]外見変更でしか選べない[-]" +
					"\r\n[ff0000]特別なもの[-]もあるよ！",
					Anime.Pointing),
				new Navi ("試してみることも" +
					"\r\nできるから見てみてね！",
					Anime.SuperHappy),
			};
			/// <summary>
			/// Single-tip array built from CTips.Tips.Emotion.
			/// </summary>
			public static readonly Navi[] emotion = { new Navi (CTips.Tips.Emotion, Anime.SuperHappy) };
			/// <summary>
			/// Single-tip array built from CTips.Tips.SendFood.
			/// </summary>
			public static readonly Navi[] ryouriageru = { new Navi(CTips.Tips.SendFood, Anime.Happy) };
			/// <summary>
			/// The fourth entry promises diamonds for completed challenges.
			/// </summary>
			public static readonly Navi[] challenge = {
				new Navi ("やる気　十分だね！", Anime.Pointing),
				new Navi ("そんなキミは" +
					"\r\n探索に向かう前に" +
					"\r\nチャレンジを見てみて", Anime.Happy),
				new Navi ("チャレンジは" +
					"\r\n[ff0000]より探索を楽しむための[-]" +
					"\r\n[ff0000]目標さ[-]", Anime.Pointing),
				new Navi ("[ff0000]チャレンジを達成できたら[-]" +
					"\r\nボクがお祝いに" +
					"\r\n[ff0000]ダイヤをプレゼント！[-]", Anime.SuperHappy),
				new Navi ("ぜひとも" +
					"\r\nチャレンジしてみてね！", Anime.SuperHappy),
			};
			/// <summary>
			/// Teaches two-finger rotation, including moving one finger alone. This is separate
			/// from the pinch zoom in Yashinomi.afteryahinomieat.
			/// </summary>
			public static readonly Navi[] camera = {
				new Navi ("立派な[0800ff]よろず工房[-]が" +
					"\r\nできたね！", Anime.SuperHappy),
				new Navi ("せっかくだから" +
					"\r\nいろんな角度から[0800ff]よろず工房[-]を" +
					"\r\n見てみたくない？",
					Anime.SuperHappy),
				new Navi ("二本の指を" +
					"\r\n画面におきながら" +
					"\r\n動かしてみて！",
					Anime.SuperHappy),
				new Navi ("同時じゃなくて二本の指の" +
					"\r\n片方を動かしてみても" +
					"\r\n色んな角度に変えられるよ",
					Anime.SuperHappy),
			};
		}

		/// <summary>
		/// Explanations for the screen counters: level, coins, diamonds and motivation.
		/// </summary>
		public static class UISetsumei
		{
			/// <summary>
			/// The first three entries are one running sentence, and the first ends in a full-width
			/// space before its break.
			/// </summary>
			public static readonly Navi[] level = {
				new Navi ("これはキミが" +
					"\r\n『トゥモローアイランド』" +
					"\r\nで　",
					Anime.Pointing),
				new Navi ("どれくらい成長したのか" +
					"\r\nそのレベルを表しているよ" +
					"\r\n数字が大きいほど",
					Anime.Pointing),
				new Navi ("建てられるものや" +
					"\r\n作れる物が増えていくよ",
					Anime.Pointing),
				new Navi ("無人島生活を楽しむために" +
					"\r\nがんばってレベルを" +
					"\r\n上げていこう！",
					Anime.SuperHappy),
			};
			/// <summary>
			/// The second entry points to the button on the right for trading diamonds into coins.
			/// </summary>
			public static readonly Navi[] coin = {
				new Navi ("これはキミが今持っている" +
					"\r\nコインの量だよ",
					Anime.Pointing),
				new Navi ("コインが足りない時は" +
					"\r\n[ff0000]右のボタン[-]を押せば[ff0000]ダイヤ[-]" +
					"\r\n[ff0000]をコインと交換できるよ！[-]",
					Anime.Happy),
			};
			/// <summary>
			/// Same two-entry shape as coin. Here the button on the right is for buying diamonds
			/// rather than trading them.
			/// </summary>
			public static readonly Navi[] daimond = {
				new Navi ("これはキミが今持っている" +
					"\r\nダイヤの量だよ",
					Anime.Pointing),
				new Navi ("ダイヤが欲しい時は" +
					"\r\n[ff0000]右のボタン[-]を押せば[ff0000]ダイヤ[-]" +
					"\r\n[ff0000]を買うことができるよ[-]",
					Anime.Happy),
			};
			/// <summary>
			/// Four entries saying that motivation rises and falls with actions, ending with
			/// encouragement to try different actions.
			/// </summary>
			public static readonly Navi[] yaruki = {
				new Navi ("これはキミのやる気を" +
					"\r\n表しているよ",
					Anime.Pointing),
				new Navi ("やる気があればあるほど" +
					"\r\nいいことがあるよ",
					Anime.Happy),
				new Navi ("やる気は色々な行動で" +
					"\r\n上がったり下がったりするよ",
					Anime.Pointing),
				new Navi ("色いろな行動を試してみてね！",
					Anime.SuperHappy),
			};
		}
	}
}
