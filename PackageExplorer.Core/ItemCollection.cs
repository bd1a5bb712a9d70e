using System;
using System.Collections;
using System.Collections.Generic;

namespace PackageExplorer.Core
{
	/// <summary>
	/// A list of items that reports additions, removals and changes of its items.
	/// </summary>
	public class ItemCollection<T> : IEnumerable<T> where T : ItemBase
	{
		#region ItemAdded/ItemRemoved/ItemChanged

		public event EventHandler<ItemEventArgs<T>> ItemAdded;
		public event EventHandler<ItemEventArgs<T>> ItemRemoved;
		public event EventHandler<ItemEventArgs<T>> ItemChanged;

		protected virtual void OnItemAdded(ItemEventArgs<T> e)
		{
			if (ItemAdded != null)
			{
				ItemAdded(this, e);
			}
		}

		protected virtual void OnItemRemoved(ItemEventArgs<T> e)
		{
			if (ItemRemoved != null)
			{
				ItemRemoved(this, e);
			}
		}

		protected virtual void OnItemChanged(ItemEventArgs<T> e)
		{
			if (ItemChanged != null)
			{
				ItemChanged(this, e);
			}
		}

		#endregion

		private readonly List<T> _items = new List<T>();

		public int Count
		{
			get { return _items.Count; }
		}

		public bool Contains(T item)
		{
			return _items.Contains(item);
		}

		public bool Remove(T item)
		{
			if (!_items.Remove(item))
			{
				return false;
			}

			item.ItemChanged -= Item_ItemChanged;
			OnItemRemoved(new ItemEventArgs<T>(item));
			return true;
		}

		/// <summary>
		/// Enumerates a copy, so an item may leave the collection while it is walked (closing
		/// documents or editors does that).
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			return new List<T>(_items).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal void Add(T item)
		{
			_items.Add(item);
			item.ItemChanged += Item_ItemChanged;
			OnItemAdded(new ItemEventArgs<T>(item));
		}

		private void Item_ItemChanged(object sender, ItemEventArgs<ItemBase> e)
		{
			OnItemChanged(new ItemEventArgs<T>((T)sender));
		}
	}
}
