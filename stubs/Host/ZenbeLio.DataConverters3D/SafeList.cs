// Plain stand-in for the host application's SafeList: a child list that changes only as a whole, through Modify.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZenbeLio.DataConverters3D
{
	public class SafeList<T> : IEnumerable<T>
	{
		private readonly object locker = new object();
		private readonly Action<T> onAdded;
		private List<T> items = new List<T>();

		public SafeList(Action<T> onAdded = null)
		{
			this.onAdded = onAdded;
		}

		public int Count => items.Count;

		public T this[int index] => items[index];

		/// <summary>Runs the change on a copy of the list, then puts the copy in place.</summary>
		public void Modify(Action<List<T>> modifier)
		{
			lock (locker)
			{
				var copy = new List<T>(items);
				modifier(copy);
				foreach (var item in copy)
				{
					onAdded?.Invoke(item);
				}

				items = copy;
			}
		}

		public int IndexOf(T item) => items.IndexOf(item);

		public void Add(T item) => Modify(list => list.Add(item));

		public bool Remove(T item)
		{
			bool removed = false;
			Modify(list => removed = list.Remove(item));
			return removed;
		}

		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
