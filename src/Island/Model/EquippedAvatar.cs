/*
 * Tracks which avatar item is worn in each of eight slots, where 0 means empty, and publishes what
 * changed. The slot setters keep two exclusivity rules: a full-face item replaces hat and face,
 * and a one-piece replaces tops and bottoms. Each setter change pushes one AvatarChangeInfo on
 * Changes, while the bulk Equip overwrites every slot at once and pushes a single list on
 * AllChanges. An instance copied from another acts as an editable draft that ApplyToMaster writes
 * back, while Save and Esthetic build server requests.
 */
namespace Island.Model
{
    using ExitGames.Client.Photon;
    using System.Linq;
    using LitJson;
    using System.Collections.Generic;
    using System;
    using UniRx;
    using UnityEngine;
    using Master = Island.Master;

    public class EquippedAvatar
    {
        /// <summary>
        /// Describes one slot change: the ids taken off and the ids put on, with zeros filtered
        /// out. In the setters, the ids taken off include those cleared by an exclusivity rule.
        /// </summary>
        public class AvatarChangeInfo
        {
            /// <summary>
            /// 変更により未装備になるアバター部位
            /// </summary>
            public readonly Master.AvatarType type;

            /// <summary>
            /// 変更により未装備になるアイテムのIDリスト
            /// </summary>
            public readonly IEnumerable<int> unEquipped;

            /// <summary>
            /// 変更により装備されたアイテムのIDリスト
            /// </summary>
            public readonly IEnumerable<int> equipped;

            public AvatarChangeInfo(Master.AvatarType type, IEnumerable<int> unEquipped, IEnumerable<int> equipped)
            {
                this.type = type;
                this.unEquipped = unEquipped;
                this.equipped = equipped;
            }
        }

        /// <summary>
        /// Appearance data shared by reference with any draft copied from this instance; Esthetic
        /// sends its request through it.
        /// </summary>
        private EquippedLooks looks;
		/// <summary>
		/// Set only by the copy constructor. ApplyToMaster needs it, so it works only on instances
		/// built that way.
		/// </summary>
		private EquippedAvatar master;

        /// <summary>
        /// These public fields are written directly by the constructors, Default and the bulk
        /// Equip. Writing them directly bypasses the exclusivity rules and raises no event.
        /// </summary>
        public int hat;
        public int face;
        public int full_face;
        public int tops;
        public int bottoms;
        public int one_piece;
        public int shoes;
        public int accessory;

        /// <summary>
        /// allChanges carries the batch from the bulk Equip, and changes carries one entry per
        /// setter call.
        /// </summary>
        private Subject<List<AvatarChangeInfo>> allChanges = new Subject<List<AvatarChangeInfo>>();
        private Subject<AvatarChangeInfo> changes = new Subject<AvatarChangeInfo>();

        public EquippedAvatar() : base()
        {
        }

        public EquippedAvatar(EquippedLooks looks) : this()
        {
            this.looks = looks;
        }

		/// <summary>
		/// Copies slot values without going through the setters, so no events fire. The copy keeps
		/// the same looks object and remembers its source for ApplyToMaster.
		/// </summary>
		public EquippedAvatar(EquippedAvatar master) : this(master.looks)
		{
			this.master = master;
			this.hat = master.Hat;
			this.face = master.Face;
			this.full_face = master.full_face;
			this.tops = master.Tops;
			this.bottoms = master.Bottoms;
			this.one_piece = master.OnePiece;
			this.shoes = master.Shoes;
			this.accessory = master.Accessory;
		}

        /// <summary>
        /// Row keys carry an "ava_" prefix, unlike the JSON, Hashtable and dictionary constructors,
        /// which use the bare slot names.
        /// </summary>
        public EquippedAvatar(EquippedLooks looks, Master.DataRow row) : this(looks)
        {
            this.hat = (int)row["ava_hat"];
            this.face = (int)row["ava_face"];
            this.full_face = (int)row["ava_full_face"];
            this.tops = (int)row["ava_tops"];
            this.bottoms = (int)row["ava_bottoms"];
            this.one_piece = (int)row["ava_one_piece"];
            this.shoes = (int)row["ava_shoes"];
            this.accessory = (int)row["ava_accessory"];
        }

        // JsonObject : equip_list
        public EquippedAvatar(EquippedLooks looks, JsonData json) : this(looks)
        {
            // Each of the eight keys must be present and hold an int.
            this.hat = (int)json["hat"];
            this.face = (int)json["face"];
            this.full_face = (int)json["full_face"];
            this.tops = (int)json["tops"];
            this.bottoms = (int)json["bottoms"];
            this.one_piece = (int)json["one_piece"];
            this.shoes = (int)json["shoes"];
            this.accessory = (int)json["accessory"];
        }
	
        public EquippedAvatar(EquippedLooks looks, Hashtable hash) : this(looks)
        {
            this.hat = (int)hash["hat"];
            this.face = (int)hash["face"];
            this.full_face = (int)hash["full_face"];
            this.tops = (int)hash["tops"];
            this.bottoms = (int)hash["bottoms"];
            this.one_piece = (int)hash["one_piece"];
            this.shoes = (int)hash["shoes"];
            this.accessory = (int)hash["accessory"];
        }

        public EquippedAvatar(EquippedLooks looks, Dictionary<string, object> hash) : this(looks)
        {
            // Values are parsed from their string form, so an entry may be a boxed int or a
            // numeric string; anything else makes int.Parse throw.
            this.hat = int.Parse(hash["hat"].ToString());
            this.face = int.Parse(hash["face"].ToString());
            this.full_face = int.Parse(hash["full_face"].ToString());
            this.tops = int.Parse(hash["tops"].ToString());
            this.bottoms = int.Parse(hash["bottoms"].ToString());
            this.one_piece = int.Parse(hash["one_piece"].ToString());
            this.shoes = int.Parse(hash["shoes"].ToString());
            this.accessory = int.Parse(hash["accessory"].ToString());
        }

        /// <summary>
        /// AsObservable hides the subjects, so callers can subscribe but cannot push values.
        /// </summary>
        public IObservable<List<AvatarChangeInfo>> AllChanges { get { return this.allChanges.AsObservable(); } }

        public IObservable<AvatarChangeInfo> Changes { get { return this.changes.AsObservable(); } }

        public int Hat
        {
            get { return this.hat; }
            set
            {
                // Assigning the value already held is a no-op and raises no event.
                if (this.hat == value) return;
                // The arrays are filled before the fields change, so the deferred Where filters
                // later read the old ids. Example: with hat 5 and full_face 9, setting 7 gives
                // unEquipped {5, 9} and equipped {7}, and full_face becomes 0. Setting 0 instead
                // gives an empty equipped list.
                var unEquipped = new[] { this.hat, this.full_face };
                var equipped = new[] { value };
                this.hat = value;
                this.full_face = 0;
                this.FireEvent(Master.AvatarType.Hat, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
            }
        }

        public int Face
        {
            get { return this.face; }
            set
            {
                if (this.face == value) return;
                // Face follows the same rule as Hat: equipping or clearing it also clears the
                // full-face slot.
                var unEquipped = new[] { this.face, this.full_face };
                var equipped = new[] { value };
                this.face = value;
                this.full_face = 0;
                this.FireEvent(Master.AvatarType.Face, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
            }
        }

        public int FullFace
        {
            get { return this.full_face; }
            set
            {
                if (this.full_face == value) return;
                // A full-face item displaces both hat and face, so all three old ids are reported
                // as taken off.
                var unEquipped = new[] { this.hat, this.face, this.full_face };
                var equipped = new[] { value };
                this.full_face = value;
                this.hat = 0;
                this.face = 0;
                this.FireEvent(Master.AvatarType.FullFace, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
            }
        }

        public int Tops
        {
            get { return this.tops; }
            set
            {
                if (this.tops == value) return;
                // Tops and bottoms each clear the one-piece slot but leave the other half
                // untouched.
                var unEquipped = new[] { this.tops, this.one_piece };
                var equipped = new[] { value };
                this.tops = value;
                this.one_piece = 0;
                this.FireEvent(Master.AvatarType.Tops, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
            }
        }

        public int Bottoms
        {
            get { return this.bottoms; }
            set
            {
                if (this.bottoms == value) return;
                var unEquipped = new[] { this.bottoms, this.one_piece };
                var equipped = new[] { value };
                this.bottoms = value;
                this.one_piece = 0;
                this.FireEvent(Master.AvatarType.Bottoms, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
            }
        }

        public int OnePiece
        {
            get { return this.one_piece; }
            set
            {
                if (this.one_piece == value) return;
                // Mirrors FullFace: a one-piece clears tops and bottoms, and all three old ids are
                // reported.
                var unEquipped = new[] { this.tops, this.bottoms, this.one_piece };
                var equipped = new[] { value };
                this.one_piece = value;
                this.tops = 0;
                this.bottoms = 0;
                this.FireEvent(Master.AvatarType.OnePiece, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
            }
        }

        public int Shoes
        {
            get { return this.shoes; }
            set
            {
                if (this.shoes == value) return;
                // Shoes and accessory have no exclusive partner, so only their own old id is
                // reported.
                var unEquipped = new[] { this.shoes };
                var equipped = new[] { value };
                this.shoes = value;
                this.FireEvent(Master.AvatarType.Shoes, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
            }
        }

        public int Accessory
        {
            get { return this.accessory; }
            set
            {
                if (this.accessory == value) return;
                var unEquipped = new[] { this.accessory };
                var equipped = new[] { value };
                this.accessory = value;
                this.FireEvent(Master.AvatarType.Accessory, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
            }
        }

        public EquippedLooks Looks { get { return this.looks; } } 

        private void FireEvent(Master.AvatarType type, IEnumerable<int> unEquipped, IEnumerable<int> equipped)
        {
            var before = this.GetItemIdByType(type);
            // The fields are already updated when this runs, so subscribers that read the slots
            // see the new state.
            this.changes.OnNext(new AvatarChangeInfo(type, unEquipped, equipped));
        }

        public int GetItemIdByType(Master.AvatarType type)
        {
            // Reads through the properties. An unknown type logs an error and returns 0, the empty
            // value.
            switch (type)
            {
                case Master.AvatarType.Hat: return this.Hat;
                case Master.AvatarType.Face: return this.Face;
                case Master.AvatarType.FullFace: return this.FullFace;
                case Master.AvatarType.Tops: return this.Tops;
                case Master.AvatarType.Bottoms: return this.Bottoms;
                case Master.AvatarType.OnePiece: return this.OnePiece;
                case Master.AvatarType.Shoes: return this.Shoes;
                case Master.AvatarType.Accessory: return this.Accessory;
            }
            Debug.LogError("AvatarTypeが不正です"); return 0;
        }

        private void SetItemIdByType(Master.AvatarType type, int item_id)
        {
            // Writes through the setters, so the exclusivity rules and change events apply. An
            // unknown type logs an error and changes nothing.
            switch (type)
            {
                case Master.AvatarType.Hat:
                    this.Hat = item_id;
                    break;
                case Master.AvatarType.Face:
                    this.Face = item_id;
                    break;
                case Master.AvatarType.FullFace:
                    this.FullFace = item_id;
                    break;
                case Master.AvatarType.Tops:
                    this.Tops = item_id;
                    break;
                case Master.AvatarType.Bottoms:
                    this.Bottoms = item_id;
                    break;
                case Master.AvatarType.OnePiece:
                    this.OnePiece = item_id;
                    break;
                case Master.AvatarType.Shoes:
                    this.Shoes = item_id;
                    break;
                case Master.AvatarType.Accessory:
                    this.Accessory = item_id;
                    break;
                default:
                    Debug.LogError("AvatarTypeが不正です");
                    break;
            }
        }

        /// <summary>
        /// 指定のアイテムを、すでに装着しているアイテムと差し替えて装着します。
        /// 例 : 学ランを装備していた状態で、メイド服を装備しようとすると、学ランとメイド服なら、ブレザー欄を空けて服の欄にメイド服を挿入します
        /// すでに指定のアイテムを装着した扱いとなっている場合は、装着を解除します。
        /// 例 : アビスコートを装備していたものを、アビスコートに対して再度装着処理を行うと取り除きます
        /// </summary>
        /// <param name="item_id">指定アイテムのID</param>
        public void Equip(int item_id)
        {
            // The slot comes from the item master, so the id must exist there with avatar data.
            Master.AvatarType type = Master.Item.Get(item_id).Avatar.avatar_type;
            // Choosing the item already in its slot toggles it off, and no equip sound plays in
            // that case.
            if (this.GetItemIdByType(type) == item_id) //すでに装備中
            {
                this.Remove(item_id); //脱ぐ
            }
            else
            {
                this.SetItemIdByType(type, item_id);
                SoundManager.Instance.PlaySE("Sounds/Common/SE/36");
            }
        }

        /// <summary>
        /// 装備アイテムを直接セットして再生成させる時に使う
        /// </summary>
        /// <param name="hat"></param>
        /// <param name="face"></param>
        /// <param name="full_face"></param>
        /// <param name="tops"></param>
        /// <param name="bottoms"></param>
        /// <param name="one_piece"></param>
        /// <param name="shoes"></param>
        public void Equip(int hat, int face, int full_face, int tops, int bottoms, int one_piece, int shoes, int accessory)
        {
            // Unlike the setters, values are stored exactly as given. No slot is cleared by the
            // exclusivity rules, each entry names only its own slot's old and new id, and nothing
            // goes to Changes.
            List<AvatarChangeInfo> changeInfos = new List<AvatarChangeInfo>();

            // 帽子
            if (this.hat != hat)
            {
                // 更新前に変更情報を収集
                var unEquipped = new[] { this.hat };
                var equipped = new[] { hat };
                AvatarChangeInfo info = new AvatarChangeInfo(Master.AvatarType.Hat, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
                changeInfos.Add(info);
            }
            this.hat = hat;

            // 表情
            if (this.face != face)
            {
                // 更新前に変更情報を収集
                var unEquipped = new[] { this.face };
                var equipped = new[] { face };
                AvatarChangeInfo info = new AvatarChangeInfo(Master.AvatarType.Face, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
                changeInfos.Add(info);
            }
            this.face = face;

            // フルフェイス
            if (this.full_face != full_face)
            {
                // 更新前に変更情報を収集
                var unEquipped = new[] { this.full_face };
                var equipped = new[] { full_face };
                AvatarChangeInfo info = new AvatarChangeInfo(Master.AvatarType.FullFace, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
                changeInfos.Add(info);
            }
            this.full_face = full_face;

            // トップス
            if (this.tops != tops)
            {
                // 更新前に変更情報を収集
                var unEquipped = new[] { this.tops };
                var equipped = new[] { tops };
                AvatarChangeInfo info = new AvatarChangeInfo(Master.AvatarType.Tops, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
                changeInfos.Add(info);
            }
            this.tops = tops;

            // ボトムス
            if (this.bottoms != bottoms)
            {
                // 更新前に変更情報を収集
                var unEquipped = new[] { this.bottoms };
                var equipped = new[] { bottoms };
                AvatarChangeInfo info = new AvatarChangeInfo(Master.AvatarType.Bottoms, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
                changeInfos.Add(info);
            }
            this.bottoms = bottoms;

            // ワンピース
            if (this.one_piece != one_piece)
            {
                // 更新前に変更情報を収集
                var unEquipped = new[] { this.one_piece };
                var equipped = new[] { one_piece };
                AvatarChangeInfo info = new AvatarChangeInfo(Master.AvatarType.OnePiece, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
                changeInfos.Add(info);
            }
            this.one_piece = one_piece;

            // 靴
            if (this.shoes != shoes)
            {
                // 更新前に変更情報を収集
                var unEquipped = new[] { this.shoes };
                var equipped = new[] { shoes };
                AvatarChangeInfo info = new AvatarChangeInfo(Master.AvatarType.Shoes, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
                changeInfos.Add(info);
            }
            this.shoes = shoes;

            // アクセサリー
            if (this.accessory != accessory)
            {
                // 更新前に変更情報を収集
                var unEquipped = new[] { this.accessory };
                var equipped = new[] { accessory };
                AvatarChangeInfo info = new AvatarChangeInfo(Master.AvatarType.Accessory, unEquipped.Where(id => id != 0), equipped.Where(id => id != 0));
                changeInfos.Add(info);
            }
            this.accessory = accessory;

            // 更新通知
            this.allChanges.OnNext(changeInfos);
        }

        /// <summary>
        /// 指定のアイテムIDのアイテムを装備から外します
        /// </summary>
        /// <param name="item_id">装備を解除したいアイテムのID</param>
        public void Remove(int item_id)
        {
			// Clears whatever occupies the item's slot, even if that is a different item. An
			// already empty slot produces no event.
			this.SetItemIdByType(Master.Item.Get(item_id).Avatar.avatar_type, 0);
        }

		public void Remove(Island.Master.AvatarType type){
			this.SetItemIdByType(type, 0);
		}

		public void ApplyToMaster()
		{
			// Pushes the draft into its source through the bulk Equip, so the source emits one
			// AllChanges list instead of per-slot events.
			master.Equip(this.Hat, this.Face, this.FullFace, this.Tops, this.Bottoms, this.OnePiece, this.Shoes, this.Accessory);
		}

		public RequestObject Save() {
            // Only builds the request from the current slots; local state is not changed here.
            return API.AvatarChange(this.Hat, this.Face, this.FullFace, this.Tops, this.Bottoms, this.OnePiece, this.Shoes, this.Accessory);
        }

        /// <summary>
        /// 装備アバターからアイテムを外して、表情（性別）、フルフェイス（顏）を変更する。 
        /// サーバへのリクエストも行います。
        /// </summary>
        public IObservable<RequestObject> Esthetic(EquippedLooks newLooks)
        {
            // Evaluated before the request, so the comparison uses the sex held at call time.
            bool sexChanged = newLooks.sex != this.looks.sex;

            return this.looks.Esthetic(newLooks).Do(_ =>
            {
                // Only on a sex change is every slot cleared after the server responds, and each
                // occupied slot fires its own Changes event. With the same sex, the slots are
                // kept.
                if(sexChanged)
                    foreach (Master.AvatarType type in System.Enum.GetValues(typeof(Master.AvatarType)))
                        this.Remove(type);
            });
        }

        public List<ItemPair> GetEquippedItemList()
        {
            // Returns one entry with amount 1 per occupied slot, in slot order, skipping empty
            // slots.
            List<ItemPair> items = new List<ItemPair>();
            if (this.Hat != 0) items.Add(new ItemPair(this.Hat, 1));
            if (this.Face != 0) items.Add(new ItemPair(this.Face, 1));
            if (this.FullFace != 0) items.Add(new ItemPair(this.FullFace, 1));
            if (this.Tops != 0) items.Add(new ItemPair(this.Tops, 1));
            if (this.Bottoms != 0) items.Add(new ItemPair(this.Bottoms, 1));
            if (this.OnePiece != 0) items.Add(new ItemPair(this.OnePiece, 1));
            if (this.Shoes != 0) items.Add(new ItemPair(this.Shoes, 1));
            if (this.Accessory != 0) items.Add(new ItemPair(this.Accessory, 1));
            return items;
        }

        public static EquippedAvatar Default(EquippedLooks looks)
        {
            // Writes the fields directly, so no events fire. Male gets tops, bottoms and shoes,
            // and female gets a one-piece and shoes; any other sex gives an all-empty avatar.
            EquippedAvatar result = new EquippedAvatar(looks);
            switch(looks.sex)
            {
                case Gender.Male:
                    result.tops = 1071765;
                    result.bottoms = 1071779;
                    result.shoes = 1071838;
                    break;
                case Gender.Female:
                    result.one_piece = 1071844;
                    result.shoes = 1071838;
                    break;
            }
            return result;
        }

        public Hashtable ToHash()
        {
            // The keys match those read by the Hashtable constructor, so the result rebuilds an
            // avatar with the same slots.
            Hashtable hash = new Hashtable();
            hash.Add("hat", this.Hat);
            hash.Add("face", this.Face);
            hash.Add("full_face", this.FullFace);
            hash.Add("tops", this.Tops);
            hash.Add("bottoms", this.Bottoms);
            hash.Add("one_piece", this.OnePiece);
            hash.Add("shoes", this.Shoes);
            hash.Add("accessory", this.Accessory);
            return hash;
        }
    }
}
