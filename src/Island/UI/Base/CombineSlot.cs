/*
 * Shows the crafting slot for one grid object: a column of lines for the object's combine queue, a
 * recipe fan menu to drag from, and a live estimate of the combine time. Show queues a setup task
 * that builds the lines and links the fan menu's long-tap drag streams to this slot. Those
 * subscriptions go into onHideDisposables, which Hide disposes and replaces. Lines are refreshed
 * every half second from the user's in-process recipes. The first free line takes new input.
 * Finishing a combine resets the lines and moves the current line on.
 */
using Island.Base;
using Island.Master;
using Island.Model;
using Island.Model.Quest;
using Island.UI.Quest;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Recipe = Island.Master.Recipe;

namespace Island.UI.Base
{
    public class CombineSlot : Slot
    {
        /// <summary>
        /// Lines are only ever added, never removed; lines beyond the needed count are hidden and
        /// reused.
        /// </summary>
        protected List<CombineSlotLine> lines = new List<CombineSlotLine>();

        protected UIGrid linesGrid;
        /// <summary>
        /// Index of the free line that takes the next recipe; -1 means the object cannot start a
        /// combine now.
        /// </summary>
        protected int currentLineIndex = 0;
        protected AbstractGridContentConvert content;
        protected int input_recipe_cnt;
        protected GameObject spot;
        protected Transform draggingPanel;
        protected RecipeDetailTip detailTip;
        protected FanMenu fanMenu;
        protected InputManager inputManager;

        protected UILabel needTime;

        /// <summary>
        /// Holds subscriptions made by Show; Hide disposes it and puts a new empty one in its
        /// place.
        /// </summary>
        protected CompositeDisposable onHideDisposables = new CompositeDisposable();


        protected CombineSlotLine currentLine
        {
            // Yields null when no line is free, so callers check for null instead of an index.
            get { return currentLineIndex == -1 ? null : lines[currentLineIndex]; }
        }

        #region life cycle
        protected override void Awake()
        {
            base.Awake();
            spot = myTransform.Find("Container/Spot").gameObject;
            detailTip = myTransform.Find("Container/Detail").GetComponent<RecipeDetailTip>();
            linesGrid = myTransform.Find("Container/Lines").GetComponent<UIGrid>();
            draggingPanel = myTransform.Find("Container/DraggingPanel");
            fanMenu = FindObjectOfType<FanMenu>();
            inputManager = FindObjectOfType<InputManager>();

            needTime = myTransform.Find("Container/Slots/NeedTime").GetComponent<UILabel>();

            OnOpen.Subscribe(_ =>
            {
                ShowCurrentLine();
            }).AddTo(disposables);
            // Moves the anchor onto the current line, so thrown items travel to the free line.
            OnBeforeInto.Subscribe(anchor =>
            {
                if (currentLine != null)
                {
                    anchor.position = currentLine.transform.position;
                }
            }).AddTo(disposables);
            OnExecute.Subscribe(tuple =>
            {
                // Looks up the recipe that produces the dropped item and starts a combine with the
                // chosen count.
                content.StartCombine(Recipe.GetByOutItem(tuple.Item1.item_id), tuple.Item2, 1);
            }).AddTo(disposables);
        }

        protected void Start()
        {
            Hide();
        }
        #endregion

        protected void SupplementCombineLines(int num, int maxNum)
        {
            // Shows one line more than the unlocked stock while the master maximum is not reached,
            // so the extra line can carry the purchase button; at the maximum no extra line is
            // shown.
            var lineNum = ((num < maxNum) ? num + 1 : num);
            // Creates only the missing lines; e.g. 4 needed with 2 existing creates 2, and a zero
            // or negative result creates none.
            var shortenNum = lineNum - lines.Count;
            for (var i = 0; i < shortenNum; ++i)
            {
                var go = Util.Instantiate("Prefabs/NewUI/Base/CombineSlotLine");
                go.transform.parent = linesGrid.transform;
                go.transform.localScale = Vector3.one;
                go.name = "Line" + lines.Count;
                var line = go.GetComponent<CombineSlotLine>();
                lines.Add(line);
            }
            linesGrid.repositionNow = true;

            for (var i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                // Every line is re-initialised on each call, which clears its icon, timers and
                // purchase button before visibility is set below.
                line.Init(content, draggingPanel);
                if (i < lineNum)
                {
                    line.Show();
                    if (i == lineNum - 1 && num != maxNum)
                    {
                        var needDiamond = Constants.CombineLineExtendNeedDiamond[content.Model.combine_stock_max + 1];
                        line.ShowBillingButton(needDiamond);
                    }
                }
                else
                {
                    line.Hide();
                }
            }
        }

        #region public methods
        public void Show(AbstractGridContentConvert content, List<Recipe> recipes, int input_recipe_cnt)
        {
            // Setup runs as a queued task, so it happens after any earlier Hide or Execute task.
            AddTask(() =>
            {
                spot.SetActive(true);

                // With no recipe count the spot is still activated, but nothing else is set up.
                if (input_recipe_cnt <= 0)
                {
                    return Observable.Return(Unit.Default);
                }

                this.content = content;
                this.input_recipe_cnt = input_recipe_cnt;

                myGameObject.SetActive(true);
                UpdateCurrentLine();
                SupplementCombineLines(content.Model.combine_stock_max, content.Model.Master.combine_stock_cnt_max);

                // Buying more stock adds a line, so rebuild the lines, find the free line again
                // and reset the highlights.
                content.OnExtendCombineStockMax.Subscribe(_ =>
                {
                    SupplementCombineLines(content.Model.combine_stock_max, content.Model.Master.combine_stock_cnt_max);
                    UpdateCurrentLine();
                    DefaultLines();
                }).AddTo(onHideDisposables);

                // Fires at once and then every 0.5 s so the remaining-time labels keep counting
                // down.
                Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(0.5)).Subscribe(_ =>
                {
                    RenderLinesStatus();
                }).AddTo(onHideDisposables);

                // The three drag streams turn a fan menu entry into the item its recipe produces
                // first, so the base slot gets items rather than menu entries.
                var onFanMenuIn = fanMenu.OnLongTapDragStart.Select(tuple =>
                {
                    return new Tuple<Vector3, Item>(tuple.Item1, Item.Get(tuple.Item2.Model.Recipe.out_item_pairs.First().item_id));
                });
                var onFanMenuHover = fanMenu.OnLongTapDragMove.Select(tuple =>
                {
                    return new Tuple<Vector3, Item>(tuple.Item1, Item.Get(tuple.Item2.Model.Recipe.out_item_pairs.First().item_id));
                });
                var onFanMenuOut = fanMenu.OnLongTapDragEnd.Select(tuple =>
                {
                    return new Tuple<Vector3, Item>(tuple.Item1, Item.Get(tuple.Item2.Model.Recipe.out_item_pairs.First().item_id));
                });
                SetDragDelegaetes(onFanMenuIn, onFanMenuHover, onFanMenuOut);

                // For each drag, the time label starts from a count of 1. Each throw-in then
                // recomputes it from the input count plus thrown slots, using the user's current
                // tension. TakeUntil ends the stream at drag end, and Repeat resubscribes for the
                // next drag.
                fanMenu.OnLongTapDragStart.Select(tuple => tuple.Item2.Model.Recipe).SelectMany(recipe => OnThrowIn.Select(_ => inputCount + slots.Where(s => s.IsThrown).Count()).Select(count => new Tuple<Recipe, int>(recipe, count)).ToReactiveProperty(new Tuple<Recipe, int>(recipe, 1))).Select(tuple =>
                {
                    return tuple.Item1.CalculateNeedTime(User.Instance.Tension.Value, tuple.Item2);
                }).Select(time => Util.SecondsToFormattedString(time)).TakeUntil(fanMenu.OnLongTapDragEnd).Repeat().Subscribe(stringTime =>
                {
                    needTime.text = stringTime;
                }).AddTo(onHideDisposables);

                // Turns EasyTouch off while a recipe is dragged and back on when the drag ends, so
                // the drag does not also move the camera.
                fanMenu.OnLongTapDragStart.Select(_ => false).Merge(fanMenu.OnLongTapDragEnd.Select(_ => true)).Subscribe(EasyTouch.SetEnabled).AddTo(onHideDisposables);

                // While dragging, the dragged entry shrinks when it enters this slot and grows
                // again when it leaves. These go into the drag-delegate disposable, so Hide ends
                // them.
                fanMenu.OnLongTapDragStart.SelectMany(_ => OnEnter.Select(__ => _)).TakeUntil(fanMenu.OnLongTapDragEnd).Repeat().Subscribe(tuple =>
                {
                    tuple.Item2.ToSmall();
                }).AddTo(onSetDragDelegatesDisposable);
                fanMenu.OnLongTapDragStart.SelectMany(_ => OnLeave.Select(__ => _)).TakeUntil(fanMenu.OnLongTapDragEnd).Repeat().Subscribe(tuple =>
                {
                    tuple.Item2.ToLarge();
                }).AddTo(onSetDragDelegatesDisposable);
                
                fanMenu.DraggingPanel = draggingPanel;
                // No drag can start while there is no free line.
                fanMenu.CanDragStart = model =>
                {
                    if (currentLine == null)
                    {
                        return false;
                    }
                    return true;
                };
                var adapter = new FanMenuAdapter("レシピ", recipes, entity =>
                {
                    return Observable.Return(0f);
                });
                fanMenu.Show(adapter, true);
                // The back button closes this slot; the operation is removed when the hide
                // disposables are disposed.
                BackButton.Instance.PushOperation(new BackButton.Operation(() =>
                {
                    Hide();
                    return Observable.Return(true);
                })).AddTo(onHideDisposables);

                // The maximum count is the smaller of what the warehouse can make and the input
                // limit. E.g. 7 craftable with a limit of 3 gives 3. Validation defers to the
                // object, and input needs a free line.
                Init(this.input_recipe_cnt, item =>
                {
                    return Math.Min(GlobalObject.Instance.UserWarehouse.CanCombineRecipeCount(Recipe.GetByOutItem(item.item_id)), input_recipe_cnt);
                }, (item, count) =>
                {
                    return content.CanStartCombine(Recipe.GetByOutItem(item.item_id), count);
                }, () =>
                {
                    return currentLine != null;
                });
                return Observable.Return(Unit.Default);
            });
        }

        public void Hide()
        {
            // Cancel runs at once, outside the queue, so pending input is dropped before the
            // teardown task runs.
            Cancel();

            AddTask(() =>
            {
                onSetDragDelegatesDisposable.Dispose();
                spot.SetActive(false);
                content = null;
                fanMenu.DraggingPanel = null;
                fanMenu.Hide();
                myGameObject.SetActive(false);
                onSetDragDelegatesDisposable.Dispose();
                onHideDisposables.Dispose();
                // A new container is needed because a disposed CompositeDisposable disposes
                // anything added to it later. Adding it to disposables lets OnDestroy clean it up.
                onHideDisposables = new CompositeDisposable();
                onHideDisposables.AddTo(disposables);
                return Observable.Return(Unit.Default);
            });
        }

        public override void SetDragDelegaetes(IObservable<Tuple<Vector3, Item>> onDragStart, IObservable<Tuple<Vector3, Item>> onDragMove, IObservable<Tuple<Vector3, Item>> onDragEnd)
        {
            base.SetDragDelegaetes(onDragStart, onDragMove, onDragEnd);

            // Adds the recipe detail tip to the base drag handling, shown for the dragged item's
            // recipe while the drag lasts.
            onDragStart.Subscribe(tuple =>
            {
                detailTip.Init(Recipe.GetByOutItem(tuple.Item2.item_id));
                detailTip.Show();
            }).AddTo(onSetDragDelegatesDisposable);
            onDragEnd.Subscribe(_ =>
            {
                detailTip.Hide();
            }).AddTo(onSetDragDelegatesDisposable);
        }
        #endregion

        protected override void Cancel()
        {
            base.Cancel();
            DefaultLines();
        }

        protected override void Execute()
        {
            base.Execute();

            // Queued after the base Execute, so the lines are reset and the next free line is
            // chosen once the combine has been started.
            AddTask(() =>
            {
                DefaultLines();
                UpdateCurrentLine();
                RenderLinesStatus();

                return Observable.Return(Unit.Default);
            });
        }

        protected void UpdateCurrentLine()
        {
            var cnt = GlobalObject.Instance.UserRecipeModel.Where(r => r.user_obj_id == content.Model.id).Count();
            currentLineIndex = content.Model.CanStartCombine() ? cnt : -1;
        }

        protected void ShowCurrentLine()
        {
            UpdateCurrentLine();
            // Highlights the free line and dims all others; with index -1 every line is dimmed.
            lines.Do((line, index) =>
            {
                if (index == currentLineIndex)
                {
                    line.Active();
                }
                else
                {
                    line.Deactive();
                }
            });
        }

        protected void DefaultLines()
        {
            lines.Do(line =>
            {
                line.Default();
            });
            lines.Do(line =>
            {
                // Clears the preview icon set while dragging, so only running recipes show after a
                // reset.
                line.RenderFakeRecipe(null);
            });
        }

        protected void RenderLinesStatus()
        {
            var recipes = GlobalObject.Instance.UserRecipeModel.Where(r => r.user_obj_id == content.Model.id).Where(r => r.status == 1/*in_process*/ ).OrderBy(r => r.CompleteDate);
            for (var i = 0; i < lines.Count; ++i )
            {
                var line = lines[i];
                // The free line is skipped so its preview is not overwritten by the timer refresh.
                if (line != currentLine)
                {
                    var recipe = recipes.ElementAtOrDefault(i);
                    line.RenderRunningRecipe(recipe, i == 0);
                }
            }
        }

        protected void OnDestroy()
        {
            disposables.Dispose();
        }
    }
}
