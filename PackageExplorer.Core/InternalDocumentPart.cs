using System;
using System.IO;
using System.IO.Packaging;

namespace PackageExplorer.Core
{
	/// <summary>
	/// A part in the package, reached by an internal relationship.
	/// </summary>
	public class InternalDocumentPart : DocumentPart
	{
		private readonly PackagePart _packagePart;
		private DocumentPartCollection _documentParts;

		internal InternalDocumentPart(Document document, PackageRelationship relationship, PackagePart packagePart)
			: base(document, relationship)
		{
			_packagePart = packagePart;
		}

		public override string Path
		{
			get { return _packagePart.Uri.ToString(); }
		}

		public override string Title
		{
			get { return System.IO.Path.GetFileName(Path); }
		}

		public override bool IsInternal
		{
			get { return true; }
		}

		public string ContentType
		{
			get { return _packagePart.ContentType; }
		}

		/// <summary>
		/// An XML part is one whose content type ends in "xml", such as application/xml or
		/// application/vnd.openxmlformats-package.core-properties+xml.
		/// </summary>
		internal bool IsXml
		{
			get { return ContentType.EndsWith("xml", StringComparison.OrdinalIgnoreCase); }
		}

		internal PackagePart InnerPackagePart
		{
			get { return _packagePart; }
		}

		/// <summary>
		/// Made on first use. A change below this part is passed on as a change of this part, so
		/// it reaches the document's own collection.
		/// </summary>
		public override DocumentPartCollection DocumentParts
		{
			get
			{
				if (_documentParts == null)
				{
					_documentParts = DocumentPartFactory.CreateDocumentParts(Document, Document, _packagePart);
					_documentParts.ItemChanged += delegate { OnItemChanged(new ItemEventArgs<ItemBase>(this)); };
				}

				return _documentParts;
			}
		}

		public override Stream OpenReadStream()
		{
			return _packagePart.GetStream(FileMode.Open, FileAccess.Read);
		}

		public override void RemoveChildPart(DocumentPart childPart)
		{
			Document.RemoveChildPart(this, childPart);
		}

		/// <summary>
		/// Replaces the part's content with the stream's.
		/// </summary>
		internal void Write(Stream stream)
		{
			using (Stream partStream = _packagePart.GetStream(FileMode.Create, FileAccess.Write))
			{
				stream.CopyTo(partStream);
			}

			OnItemChanged(new ItemEventArgs<ItemBase>(this));
		}
	}
}
