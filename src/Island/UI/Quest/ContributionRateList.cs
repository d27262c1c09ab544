using System.Linq;
using UnityEngine;
using UniRx;
using Island.Model.Quest;
using Island.Quest;

namespace Island.UI.Quest
{
    /// <summary>
    /// Each player's share of the dream's goal (the items they delivered against the amount the
    /// mission needs), one line a player in the child label "Label".
    /// </summary>
    public class ContributionRateList : MonoBehaviour
    {
        readonly CompositeDisposable disposables = new CompositeDisposable();
        StageStart stageStart;
        UILabel label;

        public string Text { get; private set; }

        public void Init(Island.Master.Mission mission, StageStart stageStart, ReactiveProperty<int> totalContribution)
        {
            this.stageStart = stageStart;
            var child = transform.Find("Label");
            label = child != null ? child.GetComponent<UILabel>() : null;
            // Each player's own count, which takes the room's event after the total does.
            Player.OnPlayerCreate.Merge(Player.OnPlayerDestroy).Select(_ => Unit.Default)
                .Merge(totalContribution.Select(_ => Unit.Default))
                .Merge(Player.OnPlayerCreate.SelectMany(p => p.Contribution.Count).Select(_ => Unit.Default))
                .Subscribe(_ => Render())
                .AddTo(disposables);
        }

        void Render()
        {
            if (stageStart == null || stageStart.clear_item == null || stageStart.clear_item.amount == 0) return;
            var amount = stageStart.clear_item.amount;
            Text = string.Join("\n", Player.Players.Values.Where(p => p != null && p.Contribution != null)
                .OrderByDescending(p => p.Contribution.Count.Value)
                .Select(p => string.Format("{0} {1}%", p.UserInfo.name, p.Contribution.Count.Value * 100 / amount)).ToArray());
            if (label != null) label.text = Text;
        }

        void OnDestroy()
        {
            disposables.Dispose();
        }
    }
}
