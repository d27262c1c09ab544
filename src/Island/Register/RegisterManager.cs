using Island.Model;
using UnityEngine;

namespace Island.Register
{
	/// <summary>
	/// Drives the register wizard: name, sex, looks, confirm. The scene's Next button and the title plate's
	/// back button move it on or back; each step is hidden and disposed before the next one is shown.
	/// </summary>
	public class RegisterManager : MonoBehaviour
	{
		protected UserInfo userInfo;
		protected AbstractState current;

		protected virtual void Start()
		{
			userInfo = new UserInfo();
			EventDelegate.Add(GameObject.Find("Next").GetComponent<UIButton>().onClick, delegate
			{
				Next();
				SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
			});
			ChangeState(new StateRegisterName(userInfo), true);
		}

		public void Next()
		{
			var state = current == null ? null : current.GetNextState();
			if (state != null) ChangeState(state, true);
		}

		public void Prev()
		{
			var state = current == null ? null : current.GetPrevState();
			if (state != null) ChangeState(state, false);
		}

		/// <summary>
		/// forward: the new step comes after the current one (FromPrevShow), else before it (FromNextShow).
		/// </summary>
		public void ChangeState(AbstractState state, bool forward)
		{
			if (current != null)
			{
				if (forward) current.ToNextHide(); else current.ToPrevHide();
				current.Dispose();
			}
			current = state;
			state.Init();
			if (forward) state.FromPrevShow(); else state.FromNextShow();
		}
	}
}
