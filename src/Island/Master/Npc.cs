using System.Linq;
using Island.Model;

namespace Island.Master
{
	/// <summary>Camp NPC master (m_npc): looks columns (sex, hair, … skin_color) and worn items (ava_*).</summary>
	public class Npc
	{
		public EquippedLooks looks;
		public EquippedAvatar avatar;

		public static Npc Get(int npc_id)
		{
			var row = DB.Query("select * from m_npc where npc_id = $1", npc_id).FirstOrDefault();
			if (row == null)
				return null;
			var looks = EquippedLooks.DictionaryToObject(row);
			return new Npc { looks = looks, avatar = new EquippedAvatar(looks, row) };
		}
	}
}
