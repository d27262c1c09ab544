using System;
using Island.Model;
using Island.UI.Register;
using UnityEngine;

namespace Island.Register
{
	/// <summary>
	/// One step of the register / looks wizard that RegisterManager drives: it finds the scene's shared UI
	/// (the "UI Root/Camera" panel, the title plate whose back button is prev, the Next and Turn buttons)
	/// and moves the manager on or back.
	/// </summary>
	public abstract class AbstractState : IDisposable
	{
		protected UserInfo userInfo;
		protected RegisterManager manager;
		protected Transform ui;
		protected RegisterTitlePlate title;
		protected GameObject next;
		protected GameObject prev;
		protected GameObject turn;

		protected AbstractState(UserInfo userInfo)
		{
			this.userInfo = userInfo;
		}

		public virtual void Init()
		{
			manager = UnityEngine.Object.FindObjectOfType<RegisterManager>();
			ui = GameObject.Find("UI Root/Camera").transform;
			title = UnityEngine.Object.FindObjectOfType<RegisterTitlePlate>();
			next = ui.Find("Next").gameObject;
			prev = title.backButton.gameObject;
			turn = ui.Find("Turn").gameObject;
		}

		public virtual void FromPrevShow() {}
		public virtual void FromNextShow() {}
		public virtual void ToNextHide() {}
		public virtual void ToPrevHide() {}

		public virtual AbstractState GetNextState() { return null; }
		public virtual AbstractState GetPrevState() { return null; }

		protected void Next() { manager.Next(); }
		protected void Prev() { manager.Prev(); }

		public virtual void Dispose() {}
	}
}
