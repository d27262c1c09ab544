/*
 * Finds a path between two grid cells with A* on a background thread and delivers it as an
 * observable. The constructor wraps each cell in a Node indexed by x then z; the end node keeps a
 * zero heuristic and the others store their straight-line distance to it. SearchCoroutine expands
 * the open node with the lowest F across eight directions at one unit per step, until it closes
 * the end node or the open list empties, then reports on the Unity thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CielaSpike;
using UniRx;
using UnityEngine;

namespace Island.Base
{
	public class AStar
	{
		/// <summary>
		/// Nodes found but not yet expanded; the whole list is sorted by F on every step.
		/// </summary>
		private List<Node> openList;
		private List<Node> closeList;

		private Node startNode;
		private Node endNode;

		/// <summary>
		/// Eight neighbours including diagonals, all costing the same single step.
		/// </summary>
		private readonly Direction[] Directions = {
			new Direction(0, 1),
			new Direction(1, 1),
			new Direction(1, 0),
			new Direction(1, -1),
			new Direction(0, -1),
			new Direction(-1, -1),
			new Direction(-1, 0),
			new Direction(-1, 1)
		};

		private Grid grid;
		private List<List<Node>> nodes;

		public AStar(Grid grid, Cell start, Cell end)
		{
			this.grid = grid;
			openList = new List<Node>();
			closeList = new List<Node>();
			nodes = new List<List<Node>>();
			for (var i = 0; i < grid.X; i++)
			{
				var column = new List<Node>();
				// One empty column per x; the loop below inserts by index, so within each column
				// grid.Each must reach z in ascending order from zero, or List.Insert throws.
				nodes.Insert(i, column);
			}

			endNode = new Node(end);
			startNode = new Node(start, endNode);
			grid.Each((x, z) =>
			{
				var cell = grid.Cells[x][z];
				if (cell == start)
				{
					nodes[x].Insert(z, startNode);
				}
				else if (cell == end)
				{
					nodes[x].Insert(z, endNode);
				}
				else
				{
					var node = new Node(cell, endNode);
					nodes[x].Insert(z, node);
				}
			});
		}

		public IObservable<List<Cell>> Search()
		{
			return Observable.FromAsyncCoroutine<List<Cell>>(observer => SearchCoroutine(observer));
		}

		protected IEnumerator SearchCoroutine(IObserver<List<Cell>> observer)
		{
			// Runs the search off the main thread; it jumps back to Unity before calling the
			// observer.
			yield return Ninja.JumpBack;
			openList.Add(startNode);

			Node node = null;
			while (true)
			{
				// When the open list is empty this yields null, which is reported as no route
				// found.
				node = openList.OrderBy(n => n.F).FirstOrDefault();
				openList.Remove(node);
				if (node == null)
				{
					yield return Ninja.JumpToUnity;
					observer.OnError(new Exception("経路が見つかりませんでした"));
					yield break;
				}

				closeList.Add(node);
				if (node == endNode) break;
				foreach (var dir in Directions)
				{
					var tx = node.X + dir.X;
					var tz = node.Z + dir.Z;

					if (tx < 0 || grid.X <= tx || tz < 0 || grid.Z <= tz) continue;

					var next = nodes[tx][tz];

					// A cell holding content blocks movement; this includes the end cell, so a
					// blocked target ends in the error.
					if (next.CantThrough) continue;

					var g = node.G + 1;
					var h = next.H;
					var f = g + h;
					if (openList.Contains(next) || closeList.Contains(next))
					{
						if (f < next.F)
						{
							next.G = g;
							next.Parent = node;
						}
					}
					else
					{
						next.G = g;
						next.Parent = node;
						openList.Add(next);
					}
				}
			}

			var result = new List<Cell>();
			// The start node has no parent, so the list runs from the first step to the end cell
			// and leaves out the start.
			while (node.Parent != null)
			{
				result.Insert(0, node.Cell);
				node = node.Parent;
			}

			yield return Ninja.JumpToUnity;
			observer.OnNext(result);
			observer.OnCompleted();
		}

		private class Node
		{
			public Cell Cell;

			public int G;

			public readonly float H;

			public Node Parent;

			public Node(Cell cell, Node endNode) : this(cell)
			{
				H = Heuristic(endNode);
			}

			public Node(Cell cell)
			{
				Cell = cell;
				CantThrough = Cell.Content != null;
			}

			public float F => G + H;

			public int X => Cell.X;

			public int Z => Cell.Z;

			public bool CantThrough { get; private set; }

			//今のノードから目的地のノードまでの距離
			private float Heuristic(Node endNode)
			{
				// Euclidean distance, e.g. from (0,0) to an end at (3,4) gives sqrt(9+16) = 5.
				var dx = Mathf.Pow(endNode.X - X, 2f);
				var dz = Mathf.Pow(endNode.Z - Z, 2f);
				return Mathf.Sqrt(dx + dz);
			}
		}

		private class Direction
		{
			public int X;
			public int Z;

			public Direction(int x, int z)
			{
				X = x;
				Z = z;
			}
		}
	}
}
