using System.Collections;

namespace PackageExplorer.Core.Services
{
	/// <summary>
	/// The program's services by their type. A service that is not set gives null.
	/// </summary>
	public static class ServiceManager
	{
		private static readonly Hashtable _services = new Hashtable();

		public static Hashtable Services
		{
			get { return _services; }
		}
	}
}
