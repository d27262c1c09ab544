/*
 * Shows a short-lived harvest billboard. Init parents it to a grid cell and loads the item texture
 * asynchronously. Update fades the alpha of the material's _MainColor from 1 to 0 over one second,
 * then destroys the object.
 */
using System;
using Island.Base;
using UniRx;
using UnityEngine;

namespace Island.UI.Base
{
	/// <summary>
	/// 収穫のやつ
	/// シェーダーを使わないUI扱いなので一定時間で消す
	/// </summary>
	public class PlantCrop : BillboardUI
	{
		protected float elapsed = 0;

		protected Material mat;
		
		protected IDisposable disposable;

		protected override void Awake()
		{
			base.Awake();
			
			// Reading .material gives this renderer its own material instance, so the fade does
			// not change other quads.
			mat = myTransform.Find("ItemContainer/Quad").GetComponent<MeshRenderer>().material;
		}

		protected override void Update()
		{
			base.Update();

			elapsed += Time.deltaTime;

			// For example, 0.25 s elapsed gives an alpha of 0.75, and at 1 s or later the object
			// is destroyed.
			if (elapsed < 1)
			{
				mat.SetColor("_MainColor", new Color(1, 1, 1, 1 - elapsed));
			}
			else
			{
				Destroy(gameObject);
			}
		}
		
		public void Init(GridContent content, int item_id)
		{
			myTransform.parent     = content.Transform;
			myTransform.localScale = Vector3.one;
			myTransform.localPosition = Vector3.zero;

			// The load is disposed in OnDestroy, so a texture that arrives after the fade is never
			// applied.
			disposable = Pool.LoadFromBundleAsync<Texture2D>(Util.GetItemTexturePath(item_id))
				.Subscribe(a =>
				{
					mat.SetTexture("_MainTex", a);
				});
		}

		protected void OnDestroy()
		{
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
	}
}
