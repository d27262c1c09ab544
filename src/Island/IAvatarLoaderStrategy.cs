using System.Collections;
using UnityEngine;
using Island.Master;

namespace Island
{
	/// <summary>
	/// How AvatarLoader builds and dresses a model (separate meshes or one combined mesh).
	/// </summary>
	public interface IAvatarLoaderStrategy
	{
		void Init(AvatarLoader loader);
		GameObject InstantiateBaseModel();
		IEnumerator ApplyModel(string face, string hat, string tops, string bottoms, string shoes, string accessory);
		IEnumerator ApplyLooksParts(LooksType type, int looks_id);
		IEnumerator ApplyLooksColor(LooksType type, int color_id);
		IEnumerator ApplyAvatarParts(AvatarType type, int item_id);
	}
}
