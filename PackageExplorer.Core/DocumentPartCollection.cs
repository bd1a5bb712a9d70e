/*
 * Holds the child parts of the package or of one part.
 */
namespace PackageExplorer.Core
{
	public class DocumentPartCollection : ItemCollection<DocumentPart>
	{
	}
}
