/*
 * Turns the relationships of a package or of a part into document parts. Parts already in storage
 * are reused, so a part reached by several relationships is one object.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;

namespace PackageExplorer.Core
{
	internal static class DocumentPartFactory
	{
		public static DocumentPartCollection CreateDocumentParts(Document document, IPartStorage storage, Package package)
		{
			return CreateDocumentParts(document, storage, package, package.GetRelationships());
		}

		public static DocumentPartCollection CreateDocumentParts(Document document, IPartStorage storage, PackagePart packagePart)
		{
			return CreateDocumentParts(document, storage, packagePart.Package, packagePart.GetRelationships());
		}

		/// <summary>
		/// One part for each relationship, in the package's order. A relationship whose target
		/// part is not in the package is left out.
		/// </summary>
		private static DocumentPartCollection CreateDocumentParts(Document document, IPartStorage storage, Package package, IEnumerable<PackageRelationship> relationships)
		{
			DocumentPartCollection documentParts = new DocumentPartCollection();

			foreach (PackageRelationship relationship in relationships)
			{
				// External targets lie outside the package, so they get no lookup and no storage.
				if (relationship.TargetMode == TargetMode.External)
				{
					documentParts.Add(new ExternalDocumentPart(document, relationship));
					continue;
				}

				// The target is resolved against its source; for example, media/image1.png from
				// /word/document.xml gives /word/media/image1.png.
				Uri partUri = PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri);
				if (!package.PartExists(partUri))
				{
					continue;
				}

				// Storage is keyed by part URI, so a reused part keeps the relationship ID and
				// source of the relationship that first made it.
				InternalDocumentPart part = storage.HasPart(partUri) ? storage.GetPart(partUri) : null;
				if (part == null)
				{
					part = new InternalDocumentPart(document, relationship, package.GetPart(partUri));
					storage.AddPart(part);
				}

				documentParts.Add(part);
			}

			return documentParts;
		}
	}
}
