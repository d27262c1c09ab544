using System;
using Island.Quest;

namespace Island.Tutorial
{
	/// <summary>
	/// The player of the tutorial quests: stamina loss per 2 s of walking is set by the step,
	/// tapping oneself can be turned off, and fixed items are picked up through a state.
	/// </summary>
	public class TutorialPlayer : Player
	{
		public bool bugfix_dontshowtarget;
		public int staminalossper2sec;
		public Action onTarget;

		public override void AddMovingTime(float span)
		{
			staminaDeltaPer2Seconds = -staminalossper2sec;
			base.AddMovingTime(span);
		}

		public override bool Target()
		{
			if (bugfix_dontshowtarget) return false;
			Extention.Call(onTarget);
			return base.Target();
		}

		/// <summary>
		/// The tutorial room is offline, with no quest manager or room server: the item is eaten here,
		/// and fills stamina (the Yashinomi step waits for 500 after the coconut).
		/// </summary>
		protected override IObservable<float> OnClickUseItemForMyself(Island.Model.Quest.FanMenuEntity model, Inventory useFrom)
		{
			if (!useFrom.ConsumeItem(new ItemPair(model.Item.item_id, 1))) return UniRx.Observable.Return(0f);
			Island.Model.User.Instance.AddStamina(500);
			return UniRx.Observable.Return(1f);
		}

		public void PickUpFixedItem(QuestFixedItem item)
		{
			scheduledState = new StatePickUpFixedItem(this, item);
		}

		/// <summary>
		/// Drops a pickup that is scheduled or under way; the player goes back to the basic state.
		/// </summary>
		public void InterruptPickUp()
		{
			if (_scheduledState is StatePickUpFixedItem) {
				_scheduledState.Dispose();
				_scheduledState = null;
			}
			if (state is StatePickUpFixedItem) {
				state.Dispose();
				state = BaseState;
			}
		}
	}
}
