/*
 * Pins a billboard UI element to a target GameObject. Awake finds the child "total_group" and
 * hides it, and Init reparents the element under the UI camera, snaps it to the target and shows
 * it. Each Update copies the target's position. Once the target is gone the element destroys
 * itself, and OnDestroy then disposes the shared subscriptions.
 */
using UnityEngine;
using UniRx;
using Island.UI.Base;
using Island;
using System;

namespace Island.UI.Base
{	
	public class ActiveEffect : BillboardUI 
	{			
		protected GameObject target = null;		
		protected GameObject container = null;
		
		protected CompositeDisposable disposables = new CompositeDisposable();
		
		protected override void Awake()
		{	
			base.Awake();			
			container = myTransform.Find("total_group").gameObject;			
			Hide();
		}
		
		protected override void Update()
		{
			base.Update();

			if(target != null)
			{
				myTransform.position = target.transform.position;
			}
			else
			{	
				// Unity's null check also counts a destroyed target as null, so the effect removes
				// itself when its target is destroyed.
				UnityEngine.Object.Destroy(this.gameObject);
			}
		}
		
		public void Init(GameObject target)
		{
			this.target = target;
			this.myTransform.parent = GameObject.Find("UI Root/Camera").transform; 
			myTransform.position = target.transform.position;
			myTransform.localScale = Vector3.one;

			Show();
		}
		
		protected void Show()
		{
			container.SetActive(true);
		}
		
		protected void Hide()
		{
			container.SetActive(false);
		}		
		
		protected void OnDestroy()
		{
			disposables.Dispose();
		}
	}
}
