using System.Collections.Generic;
using System.Linq;

namespace Island.Master
{
	/// <summary>Avatar part master (m_avatar). sex: 1 male, 2 female, 3 both.</summary>
	public class Avatar
	{
		public int avatar_id;
		public AvatarType avatar_type;
		public int sex;

		static List<Avatar> Avatars { get { return Table<Avatar>.Rows("m_avatar"); } }

		public static Avatar Get(int avatar_id)
		{
			return Avatars.FirstOrDefault(a => a.avatar_id == avatar_id);
		}

		public static IEnumerable<Avatar> Get(AvatarType type)
		{
			return Avatars.Where(a => a.avatar_type == type).ToList();
		}

		/// <summary>The item that puts this part on.</summary>
		public Item Item { get { return Item.GetByAvatarId(avatar_id); } }
	}
}
