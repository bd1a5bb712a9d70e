/*
 * Carries a tool window's title. Show only raises Showed, which the inspector's window answers by
 * docking itself in its panel, so with no window attached nothing appears.
 */
using System;

namespace PackageExplorer.Core
{
	/// <summary>
	/// The core object of a tool window.
	/// </summary>
	public class Inspector : SelectableItemBase
	{
		#region Showed

		public event EventHandler<EventArgs> Showed;

		protected virtual void OnShowed(EventArgs e)
		{
			if (Showed != null)
			{
				Showed(this, e);
			}
		}

		#endregion

		private readonly string _title;

		public Inspector(object owner, string title)
			: base(Guid.NewGuid(), owner)
		{
			_title = title;
		}

		public string Title
		{
			get { return _title; }
		}

		public void Show()
		{
			OnShowed(EventArgs.Empty);
		}
	}
}
