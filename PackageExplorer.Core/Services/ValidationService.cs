/*
 * Walks the part tree, either from a document's top-level parts or from one part. It parses every
 * XML part it finds and collects one line per parse error. Report then shows all lines in one
 * message, or the no-errors text when there are none.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace PackageExplorer.Core.Services
{
	/// <summary>
	/// Checks that the internal XML parts parse, and reports each broken one, or that none is.
	/// </summary>
	public class ValidationService : IValidationService
	{
		public void Validate(Document document)
		{
			Report(document.DocumentParts);
		}

		public void Validate(DocumentPart part)
		{
			Report(new DocumentPart[] { part });
		}

		private static void Report(IEnumerable<DocumentPart> parts)
		{
			StringBuilder errors = new StringBuilder();
			Check(parts, new HashSet<string>(), errors);

			IMessageService messageService = (IMessageService)ServiceManager.Services[typeof(IMessageService)];
			messageService.ShowMessage(errors.Length == 0 ? "No errors were found." : errors.ToString(), System.Windows.Forms.Application.ProductName);
		}

		/// <summary>
		/// Each part is checked once, even where several relationships reach it.
		/// </summary>
		private static void Check(IEnumerable<DocumentPart> parts, HashSet<string> checkedPaths, StringBuilder errors)
		{
			foreach (DocumentPart part in parts)
			{
				// Add returns false for a path already checked, so a part reached a second time,
				// or through a cycle, is skipped along with its children.
				if (!part.IsInternal || !checkedPaths.Add(part.Path))
				{
					continue;
				}

				if (((InternalDocumentPart)part).IsXml)
				{
					XmlReaderSettings settings = new XmlReaderSettings();
					// Nothing outside the part is fetched and DTDs are skipped, so only the part's
					// own well-formedness is checked.
					settings.XmlResolver = null;
					settings.DtdProcessing = DtdProcessing.Ignore;

					try
					{
						using (Stream stream = part.OpenReadStream())
						using (XmlReader reader = XmlReader.Create(stream, settings))
						{
							// Reading to the end is what parses the whole part; the first fault
							// throws, so each part reports at most one error.
							while (reader.Read())
							{
							}
						}
					}
					catch (XmlException e)
					{
						errors.AppendLine(part.Path + ": " + e.Message);
					}
				}

				Check(part.DocumentParts, checkedPaths, errors);
			}
		}
	}
}
