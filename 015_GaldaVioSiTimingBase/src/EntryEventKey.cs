/*
 * Identifies one entry slot of an event. Each event contributes keys numbered 1 up to its
 * MaximumCoursesPerEntryToUse. Two keys are equal when their Event values compare equal with ==
 * and their EntryOrder values match, and hashing combines the same two values.
 */
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
	public class EntryEventKey
	{
		/// <summary>
		/// Returns true if both are the same reference or both are null, and false if only one is
		/// null, before Equals is reached.
		/// </summary>
		public static Boolean operator ==(EntryEventKey x, EntryEventKey y)
		{
			if (Object.ReferenceEquals(x, y))
			{
				return true;
			}
			if (((Object)x) == null || ((Object)y) == null)
			{
				return false;
			}
			return x.Equals(y);
		}

		public static Boolean operator !=(EntryEventKey x, EntryEventKey y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Two events with maximums 1 and 3 give four keys: the first event with order 1, then the
		/// second event with orders 1, 2 and 3.
		/// </summary>
		public static EntryEventKey[] GetKeys(Event[] events)
		{
			var list = new List<EntryEventKey>();
			int order;
			foreach (var eventObj in events)
			{
				for (order = 1; order <= eventObj.MaximumCoursesPerEntryToUse; order++)
				{
					list.Add(new EntryEventKey(eventObj, order));
				}
			}
			return list.ToArray();
		}

		public EntryEventKey(Event eventObj, Int32 entryOrder)
		{
			this.Event = eventObj;
			this.EntryOrder = entryOrder;
		}

		public Event Event { get; private set; }

		public Int32 EntryOrder { get; private set; }

		/// <summary>
		/// A single-entry event shows just its name, a combined single event shows just the order
		/// (such as "2"), and otherwise the name and order are joined (such as "Name 2").
		/// </summary>
		public String Title
		{
			get
			{
				if (Event.MaximumCoursesPerEntryToUse == 1)
				{
					return Event.Name;
				}
				if (Event.CombinedEvent.IsSingleEvent)
				{
					return EntryOrder.ToString();
				}
				return Event.Name + " " + EntryOrder.ToString();
			}
		}

		public override String ToString()
		{
			return Title;
		}

		public override Boolean Equals(Object obj)
		{
			if (obj is EntryEventKey)
			{
				return Equals(obj as EntryEventKey);
			}
			return base.Equals(obj);
		}

		public Boolean Equals(EntryEventKey other)
		{
			return this.Event == other.Event && this.EntryOrder == other.EntryOrder;
		}

		public override Int32 GetHashCode()
		{
			return this.Event.GetHashCode() ^ this.EntryOrder.GetHashCode();
		}
	}
}
