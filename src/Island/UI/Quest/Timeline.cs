/*
 * Posts join, leave and progress messages as TimelineLog banners under this object. Init
 * subscribes to player creation and destruction and to the contribution total, and Log pushes the
 * visible banners down before adding the new one. Each banner removes and destroys itself when
 * hidden, and OnDestroy drops the Init subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Island.Model.Quest;
using Island.Quest;

namespace Island.UI.Quest
{
    /// <summary>
    /// The banners at the top of the quest screen: who joined or left, and how far the party is from
    /// the dream. A new banner pushes the shown ones down; MaxShowContent fit.
    /// </summary>
    public class Timeline : MonoBehaviour
    {
        public const int MaxShowContent = 3;

        readonly List<TimelineLog> logs = new List<TimelineLog>();
        readonly CompositeDisposable disposables = new CompositeDisposable();

        public void Init(Island.Master.Mission mission, StageStart stageStart, ReactiveProperty<int> totalContribution)
        {
            // The local player's own arrival and exit are not announced.
            Player.OnPlayerCreate.Where(p => p != Player.LocalPlayer)
                .Subscribe(p => Log(p.UserInfo.name + "が参加しました")).AddTo(disposables);
            Player.OnPlayerDestroy.Where(p => p != Player.LocalPlayer)
                .Subscribe(p => Log(p.UserInfo.name + "が帰りました")).AddTo(disposables);
            if (stageStart != null && stageStart.clear_item != null)
            {
                var amount = stageStart.clear_item.amount;
                // Skip(1) drops the value a ReactiveProperty emits on subscribe, so only later
                // changes post. With amount 10, a total of 7 logs that 10 − 7 = 3 remain; any
                // total of 10 or more logs the completion message.
                totalContribution.Skip(1).DistinctUntilChanged()
                    .Subscribe(total => Log(total < amount ? string.Format("夢の達成まで あと{0}個", amount - total) : "夢の達成に必要な数が集まりました！"))
                    .AddTo(disposables);
            }
        }

        public void Log(string message)
        {
            // Destroyed banners compare equal to null under Unity's rules, so they are removed
            // before MoveDown is called on the rest.
            logs.RemoveAll(l => l == null);
            foreach (var shown in logs) if (shown.IsShow) shown.MoveDown();
            var log = Util.Instantiate("Prefabs/UI/Quest/TimelineLog").GetComponent<TimelineLog>();
            log.transform.parent = transform;
            log.Render(message);
            log.Show();
            // AddTo(log) ends this subscription when the banner's GameObject is destroyed.
            log.OnHide.Subscribe(_ => { logs.Remove(log); Destroy(log.gameObject); }).AddTo(log);
            logs.Add(log);
        }

        public IEnumerable<TimelineLog> Logs { get { return logs.FindAll(l => l != null && l.IsShow); } }

        void OnDestroy()
        {
            disposables.Dispose();
        }
    }
}
