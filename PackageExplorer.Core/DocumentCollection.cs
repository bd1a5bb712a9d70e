/*
 * Opens documents into the collection. When a document raises Closed, it is unhooked, removed and
 * then disposed, and the removal raises ItemRemoved for listeners such as Application.
 */
using System;

namespace PackageExplorer.Core
{
	public class DocumentCollection : ItemCollection<Document>
	{
		public Document Open(string path)
		{
			Document document = new Document(this, path);
			document.Closed += Document_Closed;
			Add(document);
			return document;
		}

		private void Document_Closed(object sender, EventArgs e)
		{
			Document document = (Document)sender;
			document.Closed -= Document_Closed;
			Remove(document);
			((IDisposable)document).Dispose();
		}
	}
}
