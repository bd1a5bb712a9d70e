/*
 * Holds what every part shares: its document, the ID of the relationship that reaches it, and the
 * URI of that relationship's source, all taken once when the part is made. Subclasses supply path,
 * title, content and children. Validate hands the part to the registered validation service.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using PackageExplorer.Core.Services;

namespace PackageExplorer.Core
{
	/// <summary>
	/// The target of one relationship of the package or of a part.
	/// </summary>
	public abstract class DocumentPart : SelectableItemBase, IValidatable
	{
		private readonly Document _document;
		private readonly string _relationshipID;
		private readonly string _sourcePath;

		protected DocumentPart(Document document, PackageRelationship relationship)
			: base(Guid.NewGuid(), document)
		{
			_document = document;
			_relationshipID = relationship.Id;
			_sourcePath = relationship.SourceUri.ToString();
		}

		public Document Document
		{
			get { return _document; }
		}

		public string RelationshipID
		{
			get { return _relationshipID; }
		}

		public string SourcePath
		{
			get { return _sourcePath; }
		}

		public abstract string Path { get; }

		public abstract string Title { get; }

		public abstract bool IsInternal { get; }

		[Browsable(false)]
		public abstract DocumentPartCollection DocumentParts { get; }

		public abstract Stream OpenReadStream();

		public abstract void RemoveChildPart(DocumentPart childPart);

		public void Validate()
		{
			// Needs the validation service registered first, as Program.Main does, since a missing
			// service gives null here.
			IValidationService validationService = (IValidationService)ServiceManager.Services[typeof(IValidationService)];
			validationService.Validate(this);
		}
	}
}
