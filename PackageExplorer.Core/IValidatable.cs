/*
 * Lets an item be checked on request, as parts are.
 */
namespace PackageExplorer.Core
{
	public interface IValidatable
	{
		void Validate();
	}
}
