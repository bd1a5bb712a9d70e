/*
 * Checks a whole document or one part and reports the result.
 */
namespace PackageExplorer.Core.Services
{
	public interface IValidationService
	{
		void Validate(Document document);
		void Validate(DocumentPart part);
	}
}
