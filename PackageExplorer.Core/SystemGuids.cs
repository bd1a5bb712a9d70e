using System;

namespace PackageExplorer.Core
{
	/// <summary>
	/// The kinds of editor a part can be opened in.
	/// </summary>
	public static class SystemGuids
	{
		public static readonly Guid XmlEditor = new Guid("4f3b9c61-2a0e-4d7a-9b55-0c1e8a6d2f01");
		public static readonly Guid BrowserEditor = new Guid("4f3b9c61-2a0e-4d7a-9b55-0c1e8a6d2f02");
		public static readonly Guid BinaryEditor = new Guid("4f3b9c61-2a0e-4d7a-9b55-0c1e8a6d2f03");
		public static readonly Guid ImageEditor = new Guid("4f3b9c61-2a0e-4d7a-9b55-0c1e8a6d2f04");
	}
}
