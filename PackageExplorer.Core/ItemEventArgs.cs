/*
 * Carries the one item that an add, remove or change concerns.
 */
using System;

namespace PackageExplorer.Core
{
	public class ItemEventArgs<T> : EventArgs
	{
		private readonly T _item;

		public ItemEventArgs(T item)
		{
			_item = item;
		}

		public T Item
		{
			get { return _item; }
		}
	}
}
