using System;

namespace PackageExplorer.Core
{
	/// <summary>
	/// Requests that the program answers with its dialogs.
	/// </summary>
	public class Events
	{
		public event EventHandler OpenFileDialog;
		public event EventHandler SaveAsFileDialog;

		public void ShowOpenFileDialog()
		{
			if (OpenFileDialog != null)
			{
				OpenFileDialog(this, EventArgs.Empty);
			}
		}

		public void ShowSaveAsFileDialog()
		{
			if (SaveAsFileDialog != null)
			{
				SaveAsFileDialog(this, EventArgs.Empty);
			}
		}
	}
}
