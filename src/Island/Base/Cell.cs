/*
 * Maps a cell's integer grid coordinates to a world position on the ground plane, with cells 0.5
 * units apart and the whole grid centred on the origin.
 */
using UnityEngine;

namespace Island.Base
{
    /// <summary>
    /// Base画面内のグリッド
    /// </summary>
    public class Cell
    {
        public Cell(Grid grid, int x, int z)
        {
            this.Grid = grid;
            X = x;
            Z = z;
        }

        /// <summary>
        /// グリッドのX座標
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// グリッドのZ座標
        /// </summary>
        public int Z { get; set; }

        /// <summary>
        /// グリッド全体
        /// </summary>
        public Grid Grid { get; set; }

        /// <summary>
        /// すでにおかれているオブジェクト
        /// </summary>
        public GridContent Content { get; set; }

        /// <summary>
        /// グリッドの世界上の情報を取得
        /// </summary>
        public Vector3 GetPosition()
        {
            // Shifts by half the grid's span, steps 0.5 per index and adds 0.25 to reach the cell
            // centre. With Grid.X of 10, X = 0 gives -2.5 + 0 + 0.25 = -2.25 and X = 9 gives -2.5
            // + 4.5 + 0.25 = 2.25, which is symmetric about zero.
            return new Vector3(
                    -((float)Grid.X / 2f) * 0.5f + X * 0.5f + 0.25f,
                    0f,
                    -((float)Grid.Z / 2f) * 0.5f + Z * 0.5f + 0.25f);
        }
    }
}
