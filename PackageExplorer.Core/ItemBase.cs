/*
 * Gives every item two kinds of notice. PropertyChanged reports one property, such as an editor's
 * IsDirty. ItemChanged reports a change of the item as a whole.
 */
using System;
using System.ComponentModel;

namespace PackageExplorer.Core
{
	/// <summary>
	/// Base of every item the program shows: documents, parts, editors and inspectors.
	/// </summary>
	public abstract class ItemBase : INotifyPropertyChanged
	{
		#region PropertyChanged/ItemChanged

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler<ItemEventArgs<ItemBase>> ItemChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}

		/// <summary>
		/// ItemCollection passes this on as its own ItemChanged, so a change of a part climbs to
		/// the collection that holds it.
		/// </summary>
		protected virtual void OnItemChanged(ItemEventArgs<ItemBase> e)
		{
			if (ItemChanged != null)
			{
				ItemChanged(this, e);
			}
		}

		#endregion

		private readonly Guid _id;
		private readonly object _owner;

		protected ItemBase(Guid id, object owner)
		{
			_id = id;
			_owner = owner;
		}
	}
}
