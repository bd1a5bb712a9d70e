using System;

namespace PackageExplorer.Core
{
	public class EditorCollection : ItemCollection<Editor>
	{
		#region SelectionChanged

		public event EventHandler<EventArgs> SelectionChanged;

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(this, e);
			}
		}

		#endregion

		private Editor _primarySelection;

		/// <summary>
		/// The editor last activated.
		/// </summary>
		public Editor PrimarySelection
		{
			get { return _primarySelection; }
		}

		/// <summary>
		/// Picks the kind of editor from the part: the browser for an external target, the image
		/// viewer for an image, the XML editor for XML and the hex viewer for anything else.
		/// </summary>
		public Editor Open(DocumentPart part)
		{
			Guid editorID = SystemGuids.BrowserEditor;

			if (part.IsInternal)
			{
				InternalDocumentPart internalPart = (InternalDocumentPart)part;

				if (internalPart.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
				{
					editorID = SystemGuids.ImageEditor;
				}
				else if (internalPart.IsXml)
				{
					editorID = SystemGuids.XmlEditor;
				}
				else
				{
					editorID = SystemGuids.BinaryEditor;
				}
			}

			return Open(editorID, part);
		}

		public Editor Open(Guid editorID, DocumentPart part)
		{
			Editor editor = new Editor(this, editorID, part);
			editor.Activated += Editor_Activated;
			editor.Closed += Editor_Closed;
			Add(editor);
			return editor;
		}

		private void SetPrimarySelection(Editor editor)
		{
			if (_primarySelection != editor)
			{
				_primarySelection = editor;
				OnSelectionChanged(EventArgs.Empty);
			}
		}

		private void Editor_Activated(object sender, EventArgs e)
		{
			SetPrimarySelection((Editor)sender);
		}

		private void Editor_Closed(object sender, EventArgs e)
		{
			Editor editor = (Editor)sender;
			editor.Activated -= Editor_Activated;
			editor.Closed -= Editor_Closed;
			Remove(editor);

			if (_primarySelection == editor)
			{
				SetPrimarySelection(null);
			}
		}
	}
}
