/*
 * Keeps a paged list of notices with an unread counter. Fetch requests a page of six, and each
 * reply is merged without duplicates, re-sorted newest first and announced one by one on OnAdd.
 * Each unread notice that is added decrements Unread once its read flag turns true.
 * Information.Read sets that flag locally before notifying the server.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

using LitJson;
using Island.Master;

namespace Island.Model
{
	public enum InformationType {
		Information = 1,
		Maintenance = 2,
		Campaign = 3
	}

	public static class InfomartionTypeExtension {
		public static string ToDisplayString (this InformationType type)
		{
			switch (type) {
			case InformationType.Information:
				return "お知らせ";
			case InformationType.Maintenance:
				return "メンテナンス";
			case InformationType.Campaign:
				return "キャンペーン";
			}
			// Values outside the three defined types give null.
			return null;
		}
	}

	public class Informations : IEnumerable<Information>
	{
		public readonly ReactiveProperty<int> Unread = new ReactiveProperty<int> (0);

		Subject<Information> onAdd = new Subject<Information> ();

		List<Information> models = new List<Information> ();

		System.Collections.Generic.IEnumerator<Information> System.Collections.Generic.IEnumerable<Information>.GetEnumerator ()
		{
			return models.GetEnumerator ();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			return models.GetEnumerator ();
		}

		public IObservable<Information> OnAdd {
			get {
				return onAdd.AsObservable ();
			}
		}

		public void SetUnreadCount (int count)
		{
			// Clamped at 0, so extra decrements stop there.
			this.Unread.Value = Mathf.Max (0, count);
		}

		public void Clear ()
		{
			// Only the list is emptied; Unread keeps its value.
			models.Clear ();
		}

		public RequestObject Fetch (int page)
		{
			var ro = API.Information (page, 6);
			ro.Subscribe (r => {
				var infoList = r.GetJson ()["info_list"];
				var modelList = new List<Information> ();
				for (int i = 0; i < infoList.Count; i++) {
					modelList.Add (new Information (infoList [i]));
				}
				AddRange (modelList);
			});
			return ro;
		}

		void AddRange (IEnumerable<Information> adds)
		{
			var newList = new List<Information> ();
			foreach (var add in adds) {
				// Notices whose id is already held are skipped, so refetching a page adds nothing
				// twice.
				if (models.Any (m => m.id == add.id)) {
					continue;
				}
				newList.Add (add);
				if (!add.read_flag.Value) {
					add.read_flag.Where (read => read).Subscribe (_ => {
						SetUnreadCount (this.Unread.Value - 1);
					});
				}
			}
			models.AddRange (newList);
			// Sorted by newest start_date first, with ties broken by higher id first. OnAdd then
			// fires for the new notices in the order they arrived, not in sorted order.
			models = models
				.OrderByDescending(m => m.start_date)
				.ThenByDescending(m => m.id)
				.ToList ();
			foreach (var nl in newList) {
				onAdd.OnNext (nl);
			}
		}
	}

	public class Information
	{
		public int id;
		public InformationType type;
		public string title;
		public string text;
		public ReactiveProperty<bool> read_flag;
        public DateTime start_date;

		public Information (JsonData json)
		{
			id = (int)json ["id"];
			type =(InformationType) (int)json ["type"];
			title = (string)json ["title"];
			text = (string)json ["text"];
			read_flag = new ReactiveProperty<bool> ((int)json ["read_flag"] == 1);
			start_date = DateTime.Parse ((string)json ["start_date"]);
		}

		public void Read ()
		{
			// Already read: nothing is sent.
			if (read_flag.Value) {
				return;
			}
			// Setting the flag first triggers the Unread decrement subscribed in AddRange.
			read_flag.Value = true;
			API.InformationRead (id);
		}
	}
}
