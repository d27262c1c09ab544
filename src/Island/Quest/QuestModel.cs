namespace Island.Quest
{
	using ExitGames.Client.Photon;
	using UnityEngine;
	using LitJson;
	using System.Linq;

	/// <summary>
	/// アイテム所持情報
	/// </summary>
	public class QuestItemModel
	{
		/// <summary>
		/// アイテムID
		/// </summary>
		public int item_id;

		/// <summary>
		/// 所持数
		/// </summary>
		public int amount;

		/// <summary>
		/// エリアIX
		/// </summary>
		public int area_index;

		/// <summary>
		/// x
		/// </summary>
		public double x;

		/// <summary>
		/// y
		/// </summary>
		public double y;

		/// <summary>
		/// Initializes a new instance of the <see cref="Island.Quest.QuestItemModel"/> class.
		/// </summary>
		/// <param name="model">Model.</param>
		public QuestItemModel(QuestRepopItemModel model)
		{
			// The area position comes from item_x and item_y, not from the placement point x and
			// y.
			item_id = model.item_id;
			amount = model.amount;
			area_index = model.area_index;
			x = model.item_x;
			y = model.item_y;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Island.Quest.QuestItemModel"/> class.
		/// </summary>
		/// <param name="hash">Hash.</param>
		public QuestItemModel(Hashtable hash)
		{
			// Direct unboxing casts need the exact boxed types ToHash writes, int and double;
			// another numeric type or a missing key throws.
			item_id = (int)hash["item_id"];
			amount = (int)hash["amount"];
			area_index = (int)hash["area_index"];
			x = (double)hash["x"];
			y = (double)hash["y"];
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Island.Quest.QuestItemModel"/> class.
		/// </summary>
		public QuestItemModel()
		{}

		/// <summary>
		/// Hashテーブル変換.
		/// </summary>
		/// <returns>Hashテーブル.</returns>
		public Hashtable ToHash()
		{
			var ret = new Hashtable ();
			ret.Add ("item_id", item_id);
			ret.Add ("amount", amount);
			ret.Add ("area_index", area_index);
			ret.Add ("x", x);
			ret.Add ("y", y);
			return ret;
		}
	}

	/// <summary>
	/// リポップアイテム情報.
	/// </summary>
	public class QuestRepopItemModel
	{
		/// <summary>
		/// 配置基準地点ｘ.
		/// </summary>
		public int x;

		/// <summary>
		/// 配置基準地点ｙ.
		/// </summary>
		public int y;

		/// <summary>
		/// アイテムID.
		/// </summary>
		public int item_id;

		/// <summary>
		/// 数.
		/// </summary>
		public int amount;

		/// <summary>
		/// エリアIX.
		/// </summary>
		public double item_x;

		/// <summary>
		/// エリアIY.
		/// </summary>
		public double item_y;

		/// <summary>
		/// エリアインデックス.
		/// </summary>
		public int area_index;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="json">Json.</param>
		public QuestRepopItemModel (JsonData json)
		{
			// LitJson casts throw when the key is missing or the value has another JSON type;
			// item_x and item_y must hold doubles.
			this.x = (int)json["x"];
			this.y = (int)json["y"];
			this.item_id = (int)json["item_id"];
			this.amount = (int)json["amount"];
			this.area_index = (int)json["area_index"];
			this.item_x = (double)json["item_x"];
			this.item_y = (double)json["item_y"];
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Island.Quest.QuestRepopItemModel"/> class.
		/// </summary>
		/// <param name="hash">Hash.</param>
		public QuestRepopItemModel(Hashtable hash)
		{
			// Goes through a string so a value stored as any numeric type, or as text, still
			// parses; a missing key or non-numeric text throws.
			x = int.Parse(System.Convert.ToString(hash["x"]));
			y = int.Parse(System.Convert.ToString(hash["y"]));
			item_id = int.Parse(System.Convert.ToString(hash["item_id"]));
			amount = int.Parse(System.Convert.ToString(hash["amount"]));
			area_index = int.Parse(System.Convert.ToString(hash["area_index"]));
			item_x = (double)hash["item_x"];
			item_y = (double)hash["item_y"];
		}

		/// <summary>
		/// タイルＸ.
		/// </summary>
		/// <value>The tile x.</value>
		public int TileX
		{
			get
			{
				// Converts the placement point, which starts at 1, to a tile index starting at 0:
				// x of 1 gives tile 0.
				return this.x-1;
			}
		}

		/// <summary>
		/// タイルＹ
		/// </summary>
		/// <value>The tile y.</value>
		public int TileY
		{
			get
			{
				return this.y-1;
			}
		}

		/// <summary>
		/// Hashテーブル変換.
		/// </summary>
		/// <returns>Hashテーブル.</returns>
		public Hashtable ToHash()
		{
			var ret = new Hashtable();
			ret.Add("x", this.x);
			ret.Add("y", this.y);
			ret.Add("item_id", this.item_id);
			ret.Add("amount", this.amount);
			ret.Add("area_index", this.area_index);
			ret.Add("item_x", this.item_x);
			ret.Add("item_y", this.item_y);
			return ret;
		}
	}

	/// <summary>
	/// ドロップしたやつ.
	/// </summary>
	public class DropItemModel
	{
		/// <summary>
		/// 入ってるやつ
		/// </summary>
		public int[] items;

		/// <summary>
		/// 位置.
		/// </summary>
		public Vector3 position;

		/// <summary>
		/// ゲームオブジェクトの一意な名前.
		/// </summary>
		public long obj_id;

		/// <summary>
		/// Initializes a new instance of the <see cref="DropItemModel"/> class.
		/// </summary>
		/// <param name="model">Model.</param>
		public DropItemModel(Island.Model.Quest.GatherDropInfo model, Vector3 position)
		{
			this.position = position;
			this.obj_id = model.obj_id;
			// Expands each entry into one id per unit, so {id 5, amount 2} becomes 5,5, then sorts
			// so higher rarity comes first. Every id must be found by Island.Master.Item.Get; an
			// entry with amount 0 adds nothing.
			this.items = model.item_list
				.SelectMany (p => Enumerable.Repeat (p.item_id, p.amount))
				.OrderByDescending (id => Island.Master.Item.Get (id).rarity)
				.ToArray ();
			this.position = position;
		}

		public ItemPair[] ItemPairs{
			get{
				return 
					items.GroupBy (i => i)
						.Select (g => new ItemPair (g.Key, g.Count ()))
						.ToArray ();
			}
		}

		public bool Subtract(int[] ids){
			Debug.Log("Show");
			var show = items.GroupBy (i => i).Select (g => new ItemPair (g.Key, g.Count ()));
			foreach (var i in show) {
				Debug.Log (i);
			}
			Debug.Log("Subtract");
			var show2 = ids.GroupBy (i => i).Select (g => new ItemPair (g.Key, g.Count ()));
			foreach (var i in show2) {
				Debug.Log (i);
			}

			// Works on a copy, so if any id in ids is missing, items stays as it was and false is
			// returned. Each id in ids removes one matching entry, so a duplicate id needs as many
			// copies in items: {5,5,7} minus {5,5} gives {7}, minus {5,5,5} gives false. An empty
			// ids array always returns true.
			var list = items.ToList ();
			foreach (var id in ids) {
				var i = list.IndexOf (id);
				if (i != -1) {
					list.RemoveAt (i);
				} else {
					return false;
				}
			}
			items = list.ToArray();

			Debug.Log("Show");
			var show3 = items.GroupBy (i => i).Select (g => new ItemPair (g.Key, g.Count ()));
			foreach (var i in show3) {
				Debug.Log (i);
			}

			return true;
		}
	}
}
