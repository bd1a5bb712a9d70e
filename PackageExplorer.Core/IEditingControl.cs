using System;
using System.IO;

namespace PackageExplorer.Core
{
	/// <summary>
	/// The control that shows an editor's part: it loads the part's stream and hands back its
	/// content when the editor saves.
	/// </summary>
	public interface IEditingControl
	{
		event EventHandler ContentChanged;
		Stream GetDataStream();
		void LoadFromStream(Stream stream);
	}
}
