using System;

namespace Island.UI
{
	/// <summary>
	/// A popup that BackStack shows over, or hides back to, the one before it.
	/// </summary>
	public interface IStackable
	{
		void Show(IStackable current, params Action[] callback);
		void Hide(IStackable oneBefore, params Action[] callback);
	}
}
