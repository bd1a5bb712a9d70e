using System;

namespace PackageExplorer.Core
{
	public sealed class Application
	{
		private static readonly Application _instance = new Application();

		private readonly DocumentCollection _documents = new DocumentCollection();
		private readonly EditorCollection _editors = new EditorCollection();
		private readonly Events _events = new Events();
		private Document _activeDocument;

		private Application()
		{
			_documents.ItemAdded += Documents_ItemAdded;
			_documents.ItemRemoved += Documents_ItemRemoved;
		}

		public static Application Instance
		{
			get { return _instance; }
		}

		public DocumentCollection Documents
		{
			get { return _documents; }
		}

		public EditorCollection Editors
		{
			get { return _editors; }
		}

		public Events Events
		{
			get { return _events; }
		}

		/// <summary>
		/// The document last activated, or null once it has closed.
		/// </summary>
		public Document ActiveDocument
		{
			get { return _activeDocument; }
		}

		/// <summary>
		/// Closes every document, asking about unsaved ones. Returns false as soon as one stays
		/// open.
		/// </summary>
		public bool Quit()
		{
			foreach (Document document in _documents)
			{
				if (!document.Close())
				{
					return false;
				}
			}

			return true;
		}

		private void Documents_ItemAdded(object sender, ItemEventArgs<Document> e)
		{
			e.Item.Activated += Document_Activated;
		}

		/// <summary>
		/// A document that closes takes its editors with it.
		/// </summary>
		private void Documents_ItemRemoved(object sender, ItemEventArgs<Document> e)
		{
			e.Item.Activated -= Document_Activated;
			if (_activeDocument == e.Item)
			{
				_activeDocument = null;
			}

			foreach (Editor editor in _editors)
			{
				if (editor.DocumentPart.Document == e.Item)
				{
					editor.Close();
				}
			}
		}

		private void Document_Activated(object sender, EventArgs e)
		{
			_activeDocument = (Document)sender;
		}
	}
}
