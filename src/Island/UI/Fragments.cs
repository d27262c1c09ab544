/*
 * Manages a static stack of IFragment screens with one transition at a time. While a push or pop
 * runs, isRunning is true and touch input is disabled everywhere. Pushes made during that time are
 * stored as actions, and Dequeue replays them one by one after each transition. Push hides the
 * visible fragments first when the new fragment asks for it, then shows the new one. Pop hides the
 * top fragment and, if that fragment had hidden the others, reshows those below it. The
 * back-button operation is registered when the stack becomes non-empty and removed when it
 * empties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Island.Model.Quest;
using DG.Tweening;

namespace Island.UI
{
    public static class Fragments
    {
        static readonly ReactiveProperty<bool> isRunning = new ReactiveProperty<bool>(false);
        static readonly List<Action> queue = new List<Action>();
        static readonly List<IFragment> stack = new List<IFragment>();

        /// <summary>
        /// Kept as a single delegate instance so the same object is both pushed to and removed from
        /// BackButton.
        /// </summary>
        static readonly BackButton.Operation backButtonOperation = BackButtonOperation;

        static Fragments()
        {
            isRunning.Subscribe(value => {
                TouchManager.SetEnabledAll(!value);
            });
        }

        public static bool Push(IFragment fragment, bool queuing = true)
        {
            // Null and duplicate fragments are rejected before any state changes.
            if(stack.Contains(fragment) || fragment == null)
            {
                return false;
            }
            if(isRunning.Value)
            {
                if(queuing)
                {
                    // The replayed call queues again by default, so if a transition is still
                    // running it moves to the back of the queue.
                    queue.Add(() => {
                        Push(fragment);
                    });
                }
                return false;
            }
            isRunning.Value = true;

            // Starts from a single value so that Zip finishes only after every visible fragment
            // has hidden; when none are visible, showing starts at once.
            var obs = Observable.Return(Unit.Default);
            if(fragment.IsHideBefore)
            {
                foreach(var frag in stack.Where(f => f.IsShow))
                {
                    obs = Observable.Zip(obs, frag.ToAfterHide(), (a,b) => Unit.Default);
                }
            }

            if(stack.Count == 0)
            {
                BackButton.Instance.PushOperation(backButtonOperation);
            }
            stack.Add(fragment);
            // On error, the lock is released and Pop removes the fragment that was just added.
            obs.SelectMany(_ => fragment.FromBeforeShow()).Take(1).Subscribe(_ => {
                UnityEngine.Debug.Log(string.Format("Fragments.Push({0})", fragment));
                isRunning.Value = false;
                Dequeue();
            }, e => {
                UnityEngine.Debug.LogError(e);
                isRunning.Value = false;
                Pop();
            });

            return true;
        }

        public static bool Pop(int times = 1, bool weak = false)
        {
            // Example: popping 2 from a one-item stack, or popping 0, does nothing and returns
            // false.
            if(times < 1 || stack.Count < times)
            {
                return false;
            }
            isRunning.Value = true;
            for(var time = 0; time < times; time++)
            {
                var stackFrag = stack.LastOrDefault();
                // A weak pop stops at the first fragment that cannot go back and leaves it in
                // place. Fragments already removed earlier in the loop stay removed.
                if(weak && !stackFrag.CanBack)
                {
                    isRunning.Value = false;
                    Dequeue();
                    return true;
                }
                stack.Remove(stackFrag);
                
                // Only the last fragment's hide is awaited before the lock is released; earlier
                // ones hide without waiting.
                if(time == times - 1)
                {
                    stackFrag.ToBeforeHide().Subscribe(_ => {
                        isRunning.Value = false;
                        if(stackFrag.IsHideBefore == false)
                        {
                            Dequeue();
                        }
                        else
                        {
                            // Walks down from the new top and reshows fragments up to and
                            // including the first one that hid its predecessors. Example: after
                            // popping from [A, B(hides), C], C and B are shown while A stays
                            // hidden.
                            var index = stack.Count;
                            while (0 <= (index -= 1)) {
                                var frag = stack[index];
                                frag.FromAfterShow().Subscribe(__ => {
                                    UnityEngine.Debug.Log(string.Format("Fragments.Pop()"));
                                });
                                if (frag.IsHideBefore) {
                                    break;
                                }
                            }
                            Dequeue();
                        }
                    }, e => {
                        UnityEngine.Debug.LogError(e);
                        isRunning.Value = false;
                        // If hiding fails, the fragment is pushed back onto the stack.
                        Push(stackFrag);
                    });
                }
                else
                {
					stackFrag.ToBeforeHide().Subscribe( _ => {} );
                }
            }

            if(stack.Count == 0)
            {
                BackButton.Instance.RemoveOperation(backButtonOperation);
            }
            return true;
        }

        public static bool WeakPop(int times = 1)
        {
            return Pop(times, true);
        }

        public static bool PopAll()
        {
            UnityEngine.Debug.Log("PopAll: " + stack.Count);
            return Pop(stack.Count, false);
        }

        /// <summary>
        /// Inserts at the bottom without any transition; an empty stack instead gets a normal Push.
        /// </summary>
        public static void Unshift(IFragment fragment)
        {
            if(stack.Contains(fragment))
            {
                return;
            }
            if(stack.Count == 0)
            {
                Push(fragment);
            }
            else
            {
                stack.Insert(0, fragment);
                fragment.Unshift();
            }
        }

        public static void ClearStack()
        {
            // Empties the queue and the stack without hiding any fragment.
            queue.Clear();
            stack.Clear();
        }

        public static IFragment GetBeforeFragment(IFragment fragment)
        {
            var index = stack.IndexOf(fragment);
            // Returns null for the bottom fragment and for a fragment not in the stack, where
            // IndexOf gives -1.
            if(index < 1)
            {
                return null;
            }
            return stack[index - 1];
        }

        /// <summary>
        /// Runs the oldest queued action. That action's push ends in another Dequeue, which drains
        /// the queue one item at a time.
        /// </summary>
        private static void Dequeue()
        {
            var action = queue.FirstOrDefault();
            if(action != null)
            {
                queue.Remove(action);
                action();
            }
        }

        private static IObservable<bool> BackButtonOperation()
        {
            // Returns true only when a weak pop succeeded and left the stack empty; it returns
            // false while a transition runs or the touch guard is off.
            if(!isRunning.Value && UITouchGuard.IsEnable)
            {
                if(WeakPop(1) && stack.Count == 0)
                {
                    return Observable.Return(true);
                }
                else
                {
                    return Observable.Return(false);
                }
            }
            else
            {
                return Observable.Return(false);
            }
        }
    }
}
