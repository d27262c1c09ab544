/*
 * Base behaviour for NPCs that visit the camp on a scheduled date, wait there and leave. Setup
 * stores the model, registers two local push notifications tied to visit_date, sets the avatar,
 * places the character on a random empty cell, and then subscribes to model.Step. Each step value,
 * delivered after a 100 ms delay, clears every queued task and dispatches to Before, Come, Stay or
 * Return. Before and the subclass's Come advance the step themselves when their tasks end, so the
 * NPC moves from Before through Come to Stay without outside calls. Return ends by destroying the
 * GameObject.
 */
using System;

using UnityEngine;

using UniRx;
using System.Linq;

using Island.Model;
using Island.Master;
using Island.Task;
using Island.UI.Base;

namespace Island.Base
{
    /**
     * 納品依頼主キャラクターの基底クラス
     * 訪問日時になるとキャンプにやって来て、依頼を受けるのを待ち、帰っていく
     */
    public abstract class CampNPC<T> : CampCharacter where T : DeliveryNpcBase
    {
        /// <summary>
        /// Set only by Setup; members that read it assume Setup has run.
        /// </summary>
        protected T model;
        
        /// <summary>
        /// World position used as the hidden waiting spot before the visit, as the arrival point,
        /// and as the point the NPC walks back to when leaving.
        /// </summary>
        protected static readonly Vector3 ComeFrom = new Vector3(5.035999f, 0f, 15.90706f);
        public T Model { get { return model; } }

        protected abstract void Come();

        protected void Setup(T model)
        {
            Tutorial.Kinou.Explain(Tutorial.Setsumei.npcnouhin, true);
            this.model = model;
            // Groups both push registrations so they can be cancelled together on arrival; it is
            // also added to disposables, so they are released if the NPC is destroyed first.
            CompositeDisposable pushDisposable = new CompositeDisposable();
            pushDisposable.AddTo(disposables);

            // ローカルPUSH通知
            LocalPushController.Instance
                .Register(DateTime.Parse(this.model.visit_date), LocalPushController.Timing.After30Minutes,
                    LocalPushController.Priority.Third
                    , "何かがあったよ！", "キャンプに何かあったみたいだよ。\u000B気になるし見に行ってみよう！")
                .AddTo(pushDisposable);

            LocalPushController.Instance
                .Register(DateTime.Parse(this.model.visit_date), LocalPushController.Timing.After24Hours,
                    LocalPushController.Priority.Second
                    , "何かがあったよ！", "キャンプで誰かが待っているかもしれないし\n" + "ちょっと見に行ってみようよ！")
                .AddTo(pushDisposable);
                    
            // Master data looked up by npc_id supplies the avatar and looks.
            Master.Npc npcModel = Master.Npc.Get(this.model.npc_id);

            SetAvatar(npcModel.avatar, npcModel.looks, AvatarLoader.ComponentType.Default);
            
            // Flattens the grid rows, keeps cells with no content and picks one at random; on a
            // full grid the NPC is not moved.
            var cell = grid.Cells.SelectMany(cells=>cells).Where(cell => cell.Content == null).Shuffle().FirstOrDefault();
            if (cell != null)
            {
                PlaceAtImmediate(cell);
            }

            // Each value first clears every task, so the previous step's behaviour stops before
            // the new one is queued.
            model.Step.Delay(TimeSpan.FromMilliseconds(100)).Subscribe(step => {
                taskManager.RemoveAllTask();
                switch(step)
                {
                case DeliveryNpc.Steps.Before:
                    // まだ来ない
                    Before();
                    break;
                case DeliveryNpc.Steps.Come:
                    // 依頼主が来たよ
                    pushDisposable.Dispose();
                    // Arrival cancels both pending push notifications before the subclass's
                    // arrival behaviour starts.
                    Come();
                    break;
                case DeliveryNpc.Steps.Stay:
                    // 完了報告するよ
                    Stay();
                    break;
                case DeliveryNpc.Steps.Return:
                    // 帰宅するよ
                    Return();
                    break;
                }
            }).AddTo(disposables);
        }
        
        protected void Before()
        {
            var task = new ActionTask(() => {
                Hide();
                PlaceAtImmediate(grid.GetCellByPosition(ComeFrom));

                // Waits for the time left until visit_date by the game clock, then moves to Come;
                // a visit_date already past fires without waiting.
                return Observable.Timer(DateTime.Parse(model.visit_date) - Timer.NowDateTime()).Finally(() => {
                    model.Step.Value = DeliveryNpc.Steps.Come;
                }).Select(_ => Unit.Default);
            });
            task.SetTag("Before").AddTo(taskManager);
        }
        
        // SEは呼び出し側で
        protected virtual void Stay()
        {
            // Each call instantiates a new billboard bound to this model and character.
            GameObject bb = Util.Instantiate("Prefabs/UI/Base/NPCBillboard");
            NPCBillboard bbCM = bb.GetComponent<NPCBillboard>();
            bbCM.Init<T>(model, this);
            Show();
            
            CampPlayer cp = GameObject.FindObjectOfType<CampPlayer>();
            int ConstActionNum = 6;
            // Chooses from the hash code, so one instance makes the same choice on each Stay. op
            // runs 0 to 5; values 0 to 4 (five of six) wander and rest, and 5 approaches the
            // player. For example, a hash of -13 gives 13 % 6 = 1, so the NPC wanders.
            int op = Mathf.Abs(this.GetHashCode()) % ConstActionNum;
            
            if (op <= (ConstActionNum - 2)) // 5/6の確率で移動、休憩
            {
                WalkAround();
                Rest();
            }
            else
            {
                // Without a CampPlayer in the scene the NPC wanders and runs instead.
                if (cp != null)
                    Appeal(cp);
                else //フォールバック
                {
                    WalkAround();
                    RunAround();
                }
            }
        }
        
        protected void Appeal(CampPlayer player)
        {
            // The body is evaluated on each run. While the NPC's cell is outside the player's
            // range-4 cells it runs to a random one; once inside, it faces the player and plays
            // the three named clips.
            var task = new ActionTask(() => {
                if (player != null)
                {
                    // Cells within range 4 of the player. isAwayFromPlayer is true when the NPC is
                    // still outside them, meaning it must keep running closer.
                    var cellsNearPlayer = grid.GetCellsByPosition(player.Position, 4);
                    var isAwayFromPlayer = ! cellsNearPlayer.Contains( grid.GetCellByPosition(Position) ) ;
                    
                    if( isAwayFromPlayer )
                    {
                        var dest = cellsNearPlayer.Shuffle().FirstOrDefault();
                        if (dest != null)
                            return RunAlongPath(dest.GetPosition());
                        else
                            return Observable.Timer(TimeSpan.FromSeconds(3)).Select(__ => Unit.Default);//フォールバック
                    }
                    else
                    {
                        LookAt(player.Position);
                        return  Animate(new string[]{"101033_Orz","101034_Orz"}, false)
                            .Delay(TimeSpan.FromSeconds(1.5)).SelectMany(_ => Animate("101035_Orz", true));
                    }
                }
                else
                {
                    // With no player, a three-second timer gives the task a body that does
                    // nothing.
                    return Observable.Timer(TimeSpan.FromSeconds(3)).Select(__ => Unit.Default);//フォールバック
                }
            });
            task.SetTag("Appeal").SetIsReusable(true).AddTo(taskManager);
        }
        
        protected virtual void Return()
        {
            var task = new ActionTask(() => {
                // Both branches pick the clip from IsAccepted, walk back to ComeFrom, and destroy
                // the GameObject once the walk sequence terminates.
                if( model.IsAccepted )
                    return Animate(model.IsAccepted?"Joy":"100531_Disappointed", true).SelectMany(_ => WalkAlongPath(grid.GetCellByPosition(ComeFrom).GetPosition()))
                        .Finally(() => Destroy(myGameObject))
                    ;//仲良くなったら喜んで帰る
                else
                    return Animate(model.IsAccepted?"Joy":"100531_Disappointed", true).SelectMany(_ => WalkAlongPath(grid.GetCellByPosition(ComeFrom).GetPosition()))
                        .Finally(() => Destroy(myGameObject))
                    ;//ガッカリして帰る
            });
            // Higher priority with interrupt-all set lets the leaving sequence replace whatever
            // task is running.
            task.SetTag("Return").SetPriority(Priority.Higher).SetCanInterruptAll(true).AddTo(taskManager);
        }

        public override void Select()
        {
            base.Select();
            
            // Come and Return only show a notice; Before and Stay add nothing here.
            switch(model.Step.Value)
            {
            case DeliveryNpc.Steps.Come:
                UI.MessageNotice.Instance.Show("お待ちください");
                break;
            case DeliveryNpc.Steps.Return:
                UI.MessageNotice.Instance.Show("帰宅中です");
                break;
            }
        }
    }
}
