/*
 * Builds a tree of event emitters on UniRx subjects. Each emitter publishes EventInfo values on
 * its own subject and then passes the same event to its parent, so a listener on a container also
 * sees events raised by every descendant. Collections and properties set the parent link when they
 * add or wrap an item. They raise Add, Remove, Clear or Change events, each with a negative code,
 * when their contents change. Objects can be filled from LitJson data through Import, and
 * collections use it to build and append new children in order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using System;
using UniRx;

namespace Island.Model
{

	public abstract class EventEmitter : IObservable<EventInfo>
	{
		/// <summary>
		/// Subject
		/// </summary>
		/// <remarks>
		/// Subject で EventInfo を発行することで他の EventEmitter とコミュニケーションします。
		/// 外部から値を直接取得できないように protected にしておきます。
		/// </remarks>
		protected Subject<EventInfo> subject = new Subject<EventInfo>();
		
		/// <summary>
		/// Parent
		/// </summary>
		/// <remarks>
		/// EventEmitter はツリー構造になっており、子供発行の Event を親に伝達することができる
		/// </remarks>
		public EventEmitter Parent { get; set; }
		
		public EventEmitter(EventEmitter parent = null)
		{				
			Parent = parent;
		}

		/// <summary>
		/// Emit Event
		/// </summary>
		/// <remarks>
		/// Event の発行。必ず event と自身(Sender(EventEmitter)) を指定してください
		/// </remarks>
		/// <param name="eventName">Event.</param>
		/// <param name="info">Sender.</param>
		protected void Trigger(int eventName, EventInfo info)
		{
			// Local subscribers are notified before the parent, so an event climbs from the
			// emitter that raised it up to the root. The eventName argument is only passed on to
			// the parent; subscribers filter on the Event field inside info.
			subject.OnNext(info);

			// Trigger() is DleegateEvent, DO NOT CHECK SELF
			if (Parent != null)
				Parent.Trigger(eventName, info);
		}

		/// <summary>
		/// An unfiltered subscriber receives this emitter's own events and every event bubbled up
		/// from its children.
		/// </summary>
		public System.IDisposable Subscribe(IObserver<EventInfo> observer)
		{			
			return subject.Subscribe(observer);
		}

		/// <summary>
		/// Target is the emitter named in the EventInfo, which for a bubbled event is the child
		/// that raised it. A filter on a particular item therefore matches only events about that
		/// item, even when the subscription is on its parent.
		/// </summary>
		public System.IDisposable Subscribe(int eventName, EventEmitter target, System.Action<EventInfo> callback)
		{			
			return subject.Where(e => e.Event == eventName)
				  		  .Where(e => e.Target == target)
						  .Subscribe(callback);
		}

		public System.IDisposable Subscribe(int eventName, System.Action<EventInfo> callback)
		{			
			return subject.Where(e => e.Event == eventName)
				  		  .Subscribe(callback);
		}


		public virtual void Import(JsonData json)
		{
		}
	}

	public class EventInfo
	{
		public readonly int Event;
		public readonly EventEmitter Target;

		public EventInfo(int ev, EventEmitter target)
		{
			Event = ev;
			Target = target;
		}

		public override string ToString()
		{
			return string.Format("Event: {0}, Target: {1}", Event.ToString(), Target);
		}
	}

	public class ObservableEvent
	{
		/// <summary>
		/// Subscribe compares codes by plain integer equality, so any other event code that reuses
		/// one of these values passes the same filters.
		/// </summary>
		public const int Change = -1;
		public const int Add = -2;
		public const int Remove = -3;
		public const int Replace = -4;
		public const int Clear = -5;
	}


	/// <summary>
	/// Event が通知される Collection
	/// </summary>
	/// <remarks>
	/// override Trigger() to trigger event
	/// </remarks>
	public class ObservableCollection<T> : EventEmitter, IEnumerable, IEnumerable<T>, ICollection<T>, IList<T>
	where T : EventEmitter, new()
	{
		public ObservableCollection(ObservableObject parent) : this(parent, default(IEnumerable<T>)) {}
		public ObservableCollection(IEnumerable<T> children) : this(null, children) {}

		protected List<T> list = new List<T>();
		
		public ObservableCollection(ObservableObject parent, IEnumerable<T> children) : base(parent)
		{
			// A null sequence leaves the collection empty. The parent link has already been set by
			// the base constructor.
			if (children == null)
				return;

			foreach (var child in children)
			{
				Add (child);
			}
		}

		public ObservableCollection() : base(null) {}

		IEnumerator<T> IEnumerable<T>.GetEnumerator() { return list.GetEnumerator (); }
		System.Collections.IEnumerator IEnumerable.GetEnumerator () { return list.GetEnumerator (); }

		// ICollection<T>
		public T this[int index] { get { return list[index]; } set { list[index] = value; } }

		/// <summary>
		/// IsReadOnly
		/// </summary>
		public bool IsReadOnly 
		{  
			get 
			{ 
				return false;
			} 
		}
		/// <summary>
		/// Count
		/// </summary>
		public int Count { get { return list.Count; } }
		/// <summary>
		/// Clear
		/// </summary>
		public void Clear() 
		{ 
			// Parent links are cleared before the list is emptied. A single Clear event is raised
			// with the collection as its target, not one Remove event per item.
			foreach (var child in list) 
			{
				child.Parent = null;
			}
			list.Clear (); 
			Trigger(ObservableEvent.Clear, new EventInfo(ObservableEvent.Clear, this));
		}
		/// <summary>
		/// Contains
		/// </summary>
		public bool Contains (T item) { return list.Contains (item); }
		/// <summary>
		/// CopyTo
		/// </summary>
		public void CopyTo (T[] array, int arrayIndex) { list.CopyTo (array, arrayIndex); }
		/// <summary>
		/// IndexOf
		/// </summary>
		public int IndexOf (T item) { return list.IndexOf (item); }
		/// <summary>
		/// Insert
		/// </summary>
		public void Insert (int index, T item) 
		{ 
			// Parent is set before the event is raised, so anything the item raises later bubbles
			// through this collection.
			item.Parent = this;
			list.Insert (index, item); 
			Trigger(ObservableEvent.Add, new EventInfo(ObservableEvent.Add, item));
		}
		/// <summary>
		/// RemoveAt
		/// </summary>
		public void RemoveAt (int index) 
		{ 
			var item = list [index];
			item.Parent = null;
			list.RemoveAt (index); 
			Trigger(ObservableEvent.Remove, new EventInfo(ObservableEvent.Remove, item));
		}
		/// <summary>
		/// RemoveAll
		/// </summary>
		public int RemoveAll(System.Predicate<T> predicate)
		{
			// Matches are collected first so the list is not changed while it is being searched.
			// Each match then goes through Remove, which raises one Remove event per item; for
			// example, three matches give three events and a return value of 3.
			var removed = list.FindAll (predicate);
			foreach (var item in removed) {
				Remove (item);
			}
			return removed.Count;
		}
		/// <summary>
		/// Add
		/// </summary>
		public void Add (T content) 
		{
			content.Parent = this;
			list.Add (content);
			Trigger(ObservableEvent.Add, new EventInfo(ObservableEvent.Add, content));
		}
		/// <summary>
		/// AddRange
		/// </summary>
		public void AddRange(IEnumerable<T> contents)
		{
			foreach (var c in contents) {
				Add(c);
			}
		}
		/// <summary>
		/// Remove
		/// </summary>
		public bool Remove (T content)
		{
			// An item that is not in the list returns false, raises no event and keeps its Parent.
			if (list.Contains (content))
			{
				content.Parent = null;
				list.Remove (content);
				Trigger(ObservableEvent.Remove, new EventInfo(ObservableEvent.Remove, content));
				return true;
			}
			return false;
		}
			
		public override void Import(JsonData json)
		{
			// Each element of the JSON array becomes a new T, built with the parameterless
			// constructor and imported before it is appended. The single Add event for that
			// element is therefore raised after its fields are filled.
			for (int i = 0; i < json.Count; i++) 
			{
				var child = new T();
				child.Import(json[i]);
				Add(child);
			}
		}

		public override string ToString()
		{
			string s = "[";
			foreach (var c in list) 
			{
				s += c.ToString() + ",";
			}
			// Trim removes the trailing comma, and an empty list gives "[]".
			s = s.Trim(',');
			s += "]";
			return s;
		}
	}


	/// <summary>
	/// ObservablePropertyValue の master になる template object
	/// </summary>
	public abstract class ObservableObject : EventEmitter
	{
		protected static readonly System.Type eventEmitterType = typeof(EventEmitter);

		/// <summary>
		/// constructor
		/// </summary>
		public ObservableObject(EventEmitter parent) : base(parent) { }
		public ObservableObject() : base(null) { }

		/// <summary>
		/// Only the parent link is set and the children are not stored here. Their events bubble up
		/// to this object, but it keeps no list of them.
		/// </summary>
		protected void Add(params EventEmitter[] children)
		{
			foreach (var child in children) 
			{
				child.Parent = this;
			}
		}

	}

	/// <summary>
	/// Property 変更 が通知される Property Value
	/// </summary>
	public class ObservableProeprty<T> : EventEmitter
	{
		protected T latestValue;

		public ObservableProeprty(ObservableObject parent) : this(default(T), parent) {}
		public ObservableProeprty(T initValue) : this(initValue, null) {}
		public ObservableProeprty(T initValue, ObservableObject parent) : base(parent) 
		{			
			// Don't set default value
			latestValue = initValue;
		}

		public ObservableProeprty() : base(null) {}

		public T Value
		{
 			get { return latestValue; }
			set 
			{ 					
				var old = latestValue;

				// Change is raised only when the old and new values differ by Equals, checked in
				// both directions, with null counted as different from any non-null value. For
				// example, setting 3 over 3 stays silent, while setting 4 over 3 stores 4 and
				// raises Change with this property as the target.
				if ((old == null && value != null) || (old != null && !old.Equals(value)) || (value == null && old != null) || (value != null && !value.Equals(old))) 
				{
					latestValue = value;
					Trigger(ObservableEvent.Change, new EventInfo(ObservableEvent.Change, this));
				}
			}
		}

		public override void Import(JsonData json)
		{
			// The JSON node is turned into its string form and converted to T. The result is
			// assigned through Value, so an import that changes the value raises Change.
			Value = (T) Convert.ChangeType (json.ToString (), typeof(T));
		}

		public override string ToString()
		{
			return string.Format("{0}", Value);
		}
	}
}
