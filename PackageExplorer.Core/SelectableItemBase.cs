/*
 * Adds activation to an item. Activate only raises Activated, which Application and
 * EditorCollection use to track the active document and editor.
 */
using System;

namespace PackageExplorer.Core
{
	public abstract class SelectableItemBase : ItemBase
	{
		#region Activated

		public event EventHandler<EventArgs> Activated;

		protected virtual void OnActivated(EventArgs e)
		{
			if (Activated != null)
			{
				Activated(this, e);
			}
		}

		#endregion

		protected SelectableItemBase(Guid id, object owner)
			: base(id, owner)
		{
		}

		public void Activate()
		{
			OnActivated(EventArgs.Empty);
		}
	}
}
