/*
 * Checks the core without a window: a package from Start.MakePackage is opened and its
 * relationships read back as parts, and a SelectionService is driven through two selections while
 * its events are recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PackageExplorer.Core;
using PackageExplorer.Core.Services;
using Xunit;

namespace PackageExplorer.Tests
{
	public class CoreTests
	{
		[Fact]
		public void EachRelationshipGivesAPartAndAMissingTargetIsLeftOut()
		{
			Document document = Application.Instance.Documents.Open(Start.MakePackage("test.docx"));
			try
			{
				// The package holds two relationships, so the document has two parts; each is
				// titled by its file name and has "/" as its source path because the package
				// itself reaches it.
				Assert.Equal(new[] { "rId1 /word/document.xml document.xml /", "rId2 /word/styles.xml styles.xml /" }, document.DocumentParts.Select(part => part.RelationshipID + " " + part.Path + " " + part.Title + " " + part.SourcePath));

				DocumentPart[] children = document.DocumentParts.First().DocumentParts.ToArray();
				// document.xml has five relationships, but rId5 points at missing.xml, which
				// MakePackage never adds, so only four parts come back.
				Assert.Equal(new[] { "rId1", "rId2", "rId3", "rId4" }, children.Select(part => part.RelationshipID));
				Assert.Equal("/word/document.xml", children[0].SourcePath);
				Assert.Equal("/word/media/image1.png", children[1].Path);
				Assert.Equal("image/png", ((InternalDocumentPart)children[1]).ContentType);
				// MakePackage writes data.bin as the three bytes 0, 1 and 2.
				Assert.Equal(3, children[3].OpenReadStream().Length);

				DocumentPart link = children[2];
				// rId3 is external: its path and title are the URI itself, and it has no stream
				// and no child parts.
				Assert.False(link.IsInternal);
				Assert.Equal("http://example.com/", link.Path);
				Assert.Equal("http://example.com/", link.Title);
				Assert.Null(link.OpenReadStream());
				Assert.Empty(link.DocumentParts);
			}
			finally
			{
				document.Close(false);
			}
		}

		[Fact]
		public void EachSelectionReplacesTheLastAndNullClearsIt()
		{
			SelectionService selection = new SelectionService();
			List<string> raised = new List<string>();
			selection.SelectionChanging += delegate { raised.Add("changing " + selection.SelectionCount); };
			selection.SelectionChanged += delegate { raised.Add("changed " + selection.SelectionCount); };

			selection.SetSelectedComponents(new object[] { "first", "second" });
			object[] copy = new object[selection.SelectionCount];
			selection.GetSelectedComponents().CopyTo(copy, 0);
			Assert.Equal(new object[] { "first", "second" }, copy);
			Assert.Equal("first", selection.PrimarySelection);

			selection.SetSelectedComponents(null);
			Assert.Equal(0, selection.SelectionCount);
			Assert.Null(selection.PrimarySelection);
			Assert.Empty(selection.GetSelectedComponents());
			// Changing is raised before the selection is replaced and Changed after it, so the
			// counts read 0 then 2 for the first call and 2 then 0 for null.
			Assert.Equal(new[] { "changing 0", "changed 2", "changing 2", "changed 0" }, raised);
		}
	}
}
