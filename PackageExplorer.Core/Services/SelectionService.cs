/*
 * Keeps the selection in an array that each set replaces. SelectionChanging is raised before every
 * set and SelectionChanged after it, even when the new selection equals the old.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;

namespace PackageExplorer.Core.Services
{
	/// <summary>
	/// Holds the objects last selected; each set replaces the whole selection, and null clears it.
	/// </summary>
	public class SelectionService : ISelectionService
	{
		#region SelectionChanging/SelectionChanged

		public event EventHandler SelectionChanging;
		public event EventHandler SelectionChanged;

		protected virtual void OnSelectionChanging(EventArgs e)
		{
			if (SelectionChanging != null)
			{
				SelectionChanging(this, e);
			}
		}

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(this, e);
			}
		}

		#endregion

		private object[] _selection = new object[0];

		public object PrimarySelection
		{
			// The first object set counts as the primary one, and with nothing selected the result
			// is null.
			get { return _selection.Length > 0 ? _selection[0] : null; }
		}

		public int SelectionCount
		{
			get { return _selection.Length; }
		}

		public bool GetComponentSelected(object component)
		{
			return Array.IndexOf(_selection, component) >= 0;
		}

		public ICollection GetSelectedComponents()
		{
			// Returns a copy, so callers cannot change the held selection through it.
			return (object[])_selection.Clone();
		}

		public void SetSelectedComponents(ICollection components)
		{
			SetSelectedComponents(components, SelectionTypes.Replace);
		}

		/// <summary>
		/// The selection type does not change the outcome: the new set always replaces the old.
		/// </summary>
		public void SetSelectedComponents(ICollection components, SelectionTypes selectionType)
		{
			OnSelectionChanging(EventArgs.Empty);

			_selection = new object[components == null ? 0 : components.Count];
			if (components != null)
			{
				components.CopyTo(_selection, 0);
			}

			OnSelectionChanged(EventArgs.Empty);
		}
	}
}
