using System.IO;
using System.IO.Packaging;

namespace PackageExplorer.Core
{
	/// <summary>
	/// The target of an external relationship, such as a hyperlink. It has no content and no
	/// children.
	/// </summary>
	public class ExternalDocumentPart : DocumentPart
	{
		private readonly string _target;
		private readonly DocumentPartCollection _documentParts = new DocumentPartCollection();

		internal ExternalDocumentPart(Document document, PackageRelationship relationship)
			: base(document, relationship)
		{
			_target = relationship.TargetUri.ToString();
		}

		public override string Path
		{
			get { return _target; }
		}

		public override string Title
		{
			get { return _target; }
		}

		public override bool IsInternal
		{
			get { return false; }
		}

		public override DocumentPartCollection DocumentParts
		{
			get { return _documentParts; }
		}

		public override Stream OpenReadStream()
		{
			return null;
		}

		public override void RemoveChildPart(DocumentPart childPart)
		{
		}
	}
}
