using UnityEngine;

namespace Island.UI
{
	/// <summary>
	/// The body that a ContainerPopup frames.
	/// </summary>
	public interface IPopupContent
	{
		GameObject gameObject { get; }
		Transform transform { get; }
		UIWidget widget { get; }
		bool DestroyOnHide { get; }
		void DelegateEvents();
		void UnDelegateEvents();
	}
}
