using System;

namespace PackageExplorer.Core
{
	/// <summary>
	/// Keeps the parts made for a package, so the factory can ask for a part before making one.
	/// </summary>
	public interface IPartStorage
	{
		bool HasPart(Uri partUri);
		InternalDocumentPart GetPart(Uri partUri);
		void AddPart(InternalDocumentPart part);
	}
}
