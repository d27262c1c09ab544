using System;

namespace Island.Base
{
	public static class GridExtensions
	{
		/// <summary>
		/// Calls action for every cell position of the grid.
		/// </summary>
		public static void Each(this Grid grid, Action<int, int> action)
		{
			for (int x = 0; x < grid.X; x++)
				for (int z = 0; z < grid.Z; z++)
					action(x, z);
		}
	}
}
