/*
 * Implements the loader strategy by driving an nk_Island_AvatarCombine component on an
 * instantiated player prefab. It writes part IDs, colors and face-part IDs into that component,
 * then runs its rebuild coroutine. Init must be called first to supply the loader, whose
 * LooksModel and ID conversion helpers it reads. InstantiateBaseModel must also run before any
 * apply method, because it caches the combine component. Each rebuild runs on the singleton runner
 * and is yielded, so the loader's task queue waits for it.
 */
using System.Collections;
using System.Collections.Generic;
using Island.Master;
using UniRx;
using UnityEngine;

namespace Island {
public class AvatarLoaderCombineStrategy : IAvatarLoaderStrategy
{
	protected AvatarLoader loader;
	protected nk_Island_AvatarCombine avatarCombine;

	public void Init (AvatarLoader loader)
	{
		this.loader = loader;
	}

	public GameObject InstantiateBaseModel ()
	{
		var gameObject =  Util.Instantiate("Models/Chr/player");
		avatarCombine = gameObject.GetComponent<nk_Island_AvatarCombine>();
		// Automatic combining is turned off, so the first rebuild happens only after ApplyModel
		// has set every ID.
		avatarCombine.RunMeshCombineOnStart = false;
		return gameObject;
	}

	public IEnumerator ApplyModel(string face, string hat, string tops, string bottoms, string shoes, string accessory)
	{
		avatarCombine.skinColor = loader.LooksModel.SkinColor.color;
		avatarCombine.eyeColor = loader.LooksModel.EyeColor.color;
		avatarCombine.hairColor = loader.LooksModel.HairColor.color;
		avatarCombine.faceEyesID = loader.ConvertToLooksId(loader.LooksModel.eye);
		avatarCombine.faceEyebrowsID = loader.ConvertToLooksId(loader.LooksModel.eyebrow);
		avatarCombine.faceMouthID = loader.ConvertToLooksId(loader.LooksModel.mouth);
		avatarCombine.faceItemID = face;
		avatarCombine.headItemID = hat;
		// Hair is looked up in the Looks master through LooksModel.hair and converted into a
		// nine-digit avatar id.
		avatarCombine.hairID = loader.ConvertToAvatarId(Looks.Get(loader.LooksModel.hair).avatar_id);
		avatarCombine.topID = tops;
		avatarCombine.bottomID = bottoms;
		avatarCombine.shoesID = shoes;
		avatarCombine.handsID = accessory;

		yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarCombine.MeshCombine());
	}

	public IEnumerator ApplyLooksParts(LooksType type, int looks_id)
	{
		// A hair change only updates hairID; any other looks type refreshes all three colors and
		// the eye, eyebrow and mouth IDs, whichever one changed.
		if (type == LooksType.Hair)
		{
			avatarCombine.hairID = loader.ConvertToAvatarId(Looks.Get(looks_id).avatar_id);
			yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarCombine.MeshCombine());
		}
		else
		{
			avatarCombine.skinColor = loader.LooksModel.SkinColor.color;
			avatarCombine.eyeColor = loader.LooksModel.EyeColor.color;
			avatarCombine.hairColor = loader.LooksModel.HairColor.color;
			avatarCombine.faceEyesID = loader.ConvertToLooksId(loader.LooksModel.eye);
			avatarCombine.faceEyebrowsID = loader.ConvertToLooksId(loader.LooksModel.eyebrow);
			avatarCombine.faceMouthID = loader.ConvertToLooksId(loader.LooksModel.mouth);
			yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarCombine.MeshCombine());
		}
	}

	public IEnumerator ApplyLooksColor(LooksType type, int color_id)
	{
		switch (type)
		{
			case LooksType.HairColor:
				avatarCombine.hairColor = loader.LooksModel.HairColor.color;
				yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarCombine.MeshCombine());
				break;
			case LooksType.EyeColor:
				avatarCombine.eyeColor = loader.LooksModel.EyeColor.color;
				// Eye color only regenerates the face texture instead of recombining the whole
				// mesh.
				yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarCombine.MakeFaceTexture());
				break;
			case LooksType.SkinColor:
				avatarCombine.skinColor = loader.LooksModel.SkinColor.color;
				yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarCombine.MeshCombine());
				break;
		}
	}

	public IEnumerator ApplyAvatarParts(AvatarType type, int item_id)
	{
		// An item id of 0 means unequipped and is replaced by the naked id; for FullFace and
		// OnePiece the naked id is also 0, so the else branches below handle removal.
		if (item_id == 0)
		{
			item_id = loader.GetNakedAvatarId(type);
		}
		switch (type)
		{
			case AvatarType.Hat:
				avatarCombine.headItemID = loader.ConvertToAvatarId(item_id);
				break;
			case AvatarType.Face:
				avatarCombine.faceItemID = loader.ConvertToAvatarId(item_id);
				break;
			case AvatarType.FullFace:
				if (item_id != 0)
				{
					avatarCombine.faceItemID = loader.ConvertToAvatarId(item_id);
				}
				else
				{
					// Removing a full-face item resets both the face and head slots to naked
					// parts.
					avatarCombine.faceItemID = loader.ConvertToAvatarId(loader.GetNakedAvatarId(AvatarType.Face));
					avatarCombine.headItemID = loader.ConvertToAvatarId(loader.GetNakedAvatarId(AvatarType.Hat));
				}
				break;
			case AvatarType.Tops:
				avatarCombine.topID = loader.ConvertToAvatarId(item_id);
				break;
			case AvatarType.OnePiece:
				if (item_id != 0)
				{
					avatarCombine.topID = loader.ConvertToAvatarId(item_id);
				}
				else
				{
					avatarCombine.topID = loader.ConvertToAvatarId(loader.GetNakedAvatarId(AvatarType.Tops));
				}
				// The bottoms slot is reset to naked on every one-piece change, both when
				// equipping and when removing.
				avatarCombine.bottomID = loader.ConvertToAvatarId(loader.GetNakedAvatarId(AvatarType.Bottoms));
				break;
			case AvatarType.Bottoms:
				avatarCombine.bottomID = loader.ConvertToAvatarId(item_id);
				break;
			case AvatarType.Shoes:
				avatarCombine.shoesID = loader.ConvertToAvatarId(item_id);
				break;
			case AvatarType.Accessory:
				avatarCombine.handsID = loader.ConvertToAvatarId(item_id);
				break;
		}

		// Every type, including ones no case matches, ends with a full mesh recombine.
		yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarCombine.MeshCombine());
	}
}
}
