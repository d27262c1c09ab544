/*
 * Base class for characters that move on the camp Grid. Movement is queued as ActionTasks in a
 * TaskManager, which is disposed with the character. Wandering picks a random empty cell and walks
 * or runs there along an A* path. Rest plays a sit or sleep animation sequence. The other methods
 * place the character or turn it toward the camera.
 */
using System;
using System.Linq;
using Island.Master;
using Island.Model;
using Island.Task;
using UniRx;
using UnityEngine;
using Random = System.Random;

namespace Island.Base {
    public class CampCharacter : Character {
        protected Grid grid;
        protected TaskManager taskManager = new TaskManager();

        protected override void Awake() {
            base.Awake();
            // The task manager is tied to the base class's disposables, so pending tasks are
            // released with the character.
            taskManager.AddTo(disposables);

            grid = FindObjectOfType<Grid>();
        }

        protected void WalkAround() {
            MoveAround(WalkAlongPath, "WalkAround");
        }

        protected void RunAround() {
            MoveAround(RunAlongPath, "RunAround");
        }

        /// <summary>
        /// Picks a random cell with no content and moves there. If every cell is occupied, it waits
        /// one second instead, so the reusable task still gets an observable that completes.
        /// </summary>
        protected void MoveAround(Func<Vector3, IObservable<Unit>> moveAction, string tag) {
            new ActionTask(() => {
                    // ランダムで行ける場所を探す
                    Cell to = grid.Cells
                        .SelectMany(cells => cells)
                        .Where(cell => cell.Content == null)
                        .Shuffle()
                        .FirstOrDefault();
                    return (to != null)
                        ? moveAction(to.GetPosition())
                        : Observable.Timer(TimeSpan.FromSeconds(1)).Select(_ => Unit.Default);
                })
                .SetIsReusable(true)
                .SetTag(tag)
                .AddTo(taskManager);
        }

        public IObservable<Unit> WalkAlongPath(Vector3 to) {
            return MoveAlongPath(to, WalkTo);
        }

        public IObservable<Unit> RunAlongPath(Vector3 to) {
            return MoveAlongPath(to, RunTo);
        }

        /// <summary>
        /// Finds an A* path from the cell under cachedTransform.position to the goal. Each step's move starts
        /// only after the previous one completes; Return(Unit) seeds the chain. A goal outside the
        /// grid gives an error observable.
        /// </summary>
        protected IObservable<Unit> MoveAlongPath(Vector3 to, Func<Vector3, IObservable<Unit>> moveAction) {
            Cell goalCell = grid.GetCellByPosition(to);
            if (goalCell != null) {
                Cell startCell = grid.GetCellByPosition(cachedTransform.position);
                AStar aStar = new AStar(grid, startCell, goalCell);
                return aStar.Search()
                    .SelectMany(path => {
                        // For a path [A, B, C], this builds Return.SelectMany(move
                        // A).SelectMany(move B).SelectMany(move C), so the moves run strictly in
                        // order.
                        return path.Aggregate((IObservable<Unit>)Observable.Return(Unit.Default), (observable, cell) => {
                            Vector3 destination = cell.GetPosition();
                            return observable.SelectMany(_ => moveAction(destination));
                        });
                    });
            } else {
                return Observable.Throw<Unit>(new Exception("経路が見つかりませんでした"));
            }
        }

        protected void Rest() {
            new ActionTask(() => {
                    // An even Unix second picks the Sleep set and an odd one picks SitHuggingKnee.
                    // The first two clips play, then after a 10-second delay the third plays.
                    bool isSecond = Timer.NowUnixTime() % 2 == 0;
                    string anim1 = isSecond ? "101133_Sleep" : "100933_SitHuggingKnee";
                    string anim2 = isSecond ? "101134_Sleep" : "100934_SitHuggingKnee";
                    string anim3 = isSecond ? "101135_Sleep" : "100935_SitHuggingKnee";
                    return Animate(new[] { anim1, anim2 }, false)
                        .Delay(TimeSpan.FromSeconds(10))
                        .SelectMany(_ => Animate(anim3));
                })
                .SetIsReusable(true)
                .SetTag("Rest")
                .AddTo(taskManager);
        }

        public void PlaceAtImmediate(Cell cell) {
            // Moves instantly to the cell's position, with no path or animation.
            cachedTransform.transform.position = cell.GetPosition();
        }

        public void LookAtCamera() {
            // Turns toward Camera.main, so a main camera must be tagged in the scene.
            Vector3 cameraPosition = Camera.main.transform.position;
            LookAt(cameraPosition);
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            taskManager.Dispose();
        }
    }
}
