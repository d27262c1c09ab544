using System;
using System.Collections.Generic;

namespace Island
{
	/// <summary>
	/// Item stock that a fan menu lists.
	/// </summary>
	public interface IInventory : IEnumerable<InventoryItem>, IDisposable
	{
		bool IsReadOnly { get; }
	}
}
