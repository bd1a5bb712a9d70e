/*
 * Drives the whole program through Start.Run, one fresh start per test, by clicking menu items,
 * setting tree nodes, calling private handlers by name and answering dialogs ahead of time. The
 * three helpers at the end reach the main menu, the explorer's tree and the dock panel, the last
 * two by reading private fields. Questions are answered from answers.Replies in the order queued
 * and each message shown is kept in answers.Messages, so a test queues its replies before the
 * click that asks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PackageExplorer.Core;
using PackageExplorer.Editors;
using PackageExplorer.Inspectors;
using WeifenLuo.WinFormsUI;
using Xunit;

namespace PackageExplorer.Tests
{
	/// <summary>
	/// One test for each of the program's jobs, each in a start of its own.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void StartShowsTheMenuAndTheInspectorsDockedLeftAndRight()
		{
			Start.Run((form, answers) =>
			{
				Assert.Equal("Package Explorer", form.Text);
				Assert.Equal(16, form.Icon.Width);
				// Each item's label is joined with its ShortcutKeys value, so Open and Save carry
				// Control shortcuts and Save As has none.
				Assert.Equal(new[] { "&Open... O, Control", "&Save S, Control", "Save &As... None" }, Menu(form).DropDownItems.Cast<ToolStripMenuItem>().Select(item => item.Text + " " + item.ShortcutKeys));

				DocumentInspector explorer = Start.Find<DocumentInspector>(form);
				PropertyInspector properties = Start.Find<PropertyInspector>(form);
				Assert.Equal("Document Explorer", explorer.Text);
				// The dock side is read two parents up from each inspector.
				Assert.Equal(DockStyle.Left, explorer.Parent.Parent.Dock);
				Assert.Equal("Properties", properties.Text);
				Assert.Equal(DockStyle.Right, properties.Parent.Parent.Dock);
				Assert.True(explorer.Visible && properties.Visible);
			});
		}

		[Fact]
		public void WindowPlacementIsStoredAtCloseAndRestoredAtTheNextStart()
		{
			Start.Run((form, answers) =>
			{
				// A placement is stored when it changes, so the window first leaves the one that the
				// last run stored, and the stored values go back to their defaults.
				form.Location = new Point(10, 10);
				form.Size = new Size(300, 200);
				PackageExplorer.Properties.Settings.Default.Reset();
				form.Location = new Point(40, 50);
				form.Size = new Size(640, 480);
				form.Close();
				// Saving after Close writes what closing stored, so the second start, in a new
				// application domain, can read it.
				PackageExplorer.Properties.Settings.Default.Save();
			});
			// Only the saved settings carry over into this second start.
			Start.Run((form, answers) =>
			{
				Assert.Equal(new Point(40, 50), form.Location);
				Assert.Equal(new Size(640, 480), form.Size);
				Assert.Equal(FormWindowState.Normal, form.WindowState);
			});
		}

		[Fact]
		public void OpenTakesSeveralFilesAndShowsEachAsARootNode()
		{
			Start.Run((form, answers) =>
			{
				string first = Start.MakePackage("first.docx");
				string second = Start.MakePackage("second.xlsx");
				// The name box takes several quoted names separated by a space; fileType is filled
				// with the type the dialog showed once it is answered.
				string[] fileType = Start.AnswerFileDialog("\"" + first + "\" \"" + second + "\"");
				// The first item of the menu is Open.
				Menu(form).DropDownItems[0].PerformClick();

				Assert.StartsWith("All Open XML Documents", fileType[0]);
				TreeView tree = Tree(form);
				// Each file becomes a root node named by its file name, and under the first are
				// the two parts the package reaches.
				Assert.Equal(new[] { "first.docx", "second.xlsx" }, tree.Nodes.Cast<TreeNode>().Select(node => node.Text));
				Assert.Equal(new[] { "document.xml", "styles.xml" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(node => node.Text));
			});
		}

		[Fact]
		public void ExpandingShowsTheReachedPartsAndTheDisplayMenuChangesTheirLabels()
		{
			Start.Run((form, answers) =>
			{
				Core.Application.Instance.Documents.Open(Start.MakePackage("test.docx"));
				// documentNode is document.xml under the first root.
				TreeNode documentNode = Tree(form).Nodes[0].Nodes[0];
				// Once the root is expanded, document.xml shows the four parts it reaches;
				// missing.xml gives no node.
				Tree(form).Nodes[0].Expand();
				Assert.Equal(new[] { "styles.xml", "image1.png", "http://example.com/", "data.bin" }, documentNode.Nodes.Cast<TreeNode>().Select(node => node.Text));

				ToolStripDropDownButton display = (ToolStripDropDownButton)Start.Find<ToolStrip>(Start.Find<DocumentInspector>(form)).Items[0];
				// The first display item toggles the relationship ID and the second the path in
				// place of the file name: clicking 0 gives "rId1 - document.xml", clicking 1 adds
				// "word/", and clicking 0 again drops the ID but keeps the path.
				display.DropDownItems[0].PerformClick();
				Assert.Equal("rId1 - document.xml", documentNode.Text);
				display.DropDownItems[1].PerformClick();
				Assert.Equal("rId1 - word/document.xml", documentNode.Text);
				display.DropDownItems[0].PerformClick();
				Assert.Equal("word/document.xml", documentNode.Text);
				// The path shown is relative to the word folder.
				Assert.Equal("media/image1.png", documentNode.Nodes[1].Text);
			});
		}

		[Fact]
		public void SelectingShowsTheItemInThePropertiesAndAPropertyChangeMarksTheDocumentDirty()
		{
			Start.Run((form, answers) =>
			{
				Document document = Core.Application.Instance.Documents.Open(Start.MakePackage("test.docx"));
				TreeView tree = Tree(form);
				PropertyGrid grid = Start.Find<PropertyGrid>(Start.Find<PropertyInspector>(form));

				// Selecting the root shows the document itself in the grid, and its second child,
				// styles.xml, shows the last part of the document.
				tree.SelectedNode = tree.Nodes[0];
				Assert.Same(document, grid.SelectedObject);
				tree.SelectedNode = tree.Nodes[0].Nodes[1];
				Assert.Same(document.DocumentParts.Last(), grid.SelectedObject);

				document.Properties.Creator = "Someone";
				// A property change marks the root's label with an asterisk.
				Assert.Equal("test.docx*", tree.Nodes[0].Text);
			});
		}

		[Fact]
		public void APartOpensInTheEditorThatItsContentTypeOrTheUserChooses()
		{
			Start.Run((form, answers) =>
			{
				Core.Application.Instance.Documents.Open(Start.MakePackage("test.docx"));
				DocumentInspector explorer = Start.Find<DocumentInspector>(form);
				TreeView tree = Tree(form);
				tree.Nodes[0].Expand();
				TreeNode[] parts = tree.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().ToArray();

				Func<TreeNode, Type> doubleClick = node =>
				{
					// The handler is private, so it is called by name with a left double-click on
					// the node; the active window of the dock panel then tells which editor
					// opened.
					Start.Handle(explorer, "DocumentTree_NodeMouseDoubleClick", tree, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0));
					return Panel(form).ActiveDocument.GetType();
				};
				// parts holds styles.xml, image1.png, the link and data.bin in that order, so the
				// XML, PNG, external and octet-stream parts each open in their own editor.
				Assert.Equal(typeof(XmlEditor), doubleClick(tree.Nodes[0].Nodes[0]));
				Assert.Equal(typeof(ImageEditor), doubleClick(parts[1]));
				Assert.Equal(typeof(BrowserEditor), doubleClick(parts[2]));
				Assert.Equal(typeof(BinaryEditor), doubleClick(parts[3]));

				tree.SelectedNode = parts[0];
				ToolStrip toolbar = Start.Find<ToolStrip>(explorer);
				// Toolbar items 2 and 3 open the selected styles.xml in the XML editor and then
				// the browser.
				toolbar.Items[2].PerformClick();
				Assert.IsType<XmlEditor>(Panel(form).ActiveDocument);
				toolbar.Items[3].PerformClick();
				Assert.IsType<BrowserEditor>(Panel(form).ActiveDocument);

				tree.SelectedNode = parts[3];
				// The chooser is modal, so its answer is set up before the handler call and given
				// by the timer while the dialog shows; the first entry of its list gives the XML
				// editor.
				Start.AnswerDialog(dialog =>
				{
					Start.Find<ListBox>(dialog).SelectedIndex = 0;
					((IButtonControl)dialog.AcceptButton).PerformClick();
				});
				Start.Handle(explorer, "BrowseWithMenuItem_Click", null, EventArgs.Empty);
				Assert.IsType<XmlEditor>(Panel(form).ActiveDocument);
				// The window is titled by the part's file name.
				Assert.Equal("data.bin", Panel(form).ActiveDocument.Text);
			});
		}

		[Fact]
		public void AnXmlEditMarksTheWindowAndSavingTheDocumentWritesItToDisk()
		{
			Start.Run((form, answers) =>
			{
				string path = Start.MakePackage("test.docx");
				Document document = Core.Application.Instance.Documents.Open(path);
				// The first part reached from document.xml is styles.xml, through rId1.
				Core.Application.Instance.Editors.Open(document.DocumentParts.First().DocumentParts.First()).Show();
				XmlEditor window = (XmlEditor)Panel(form).ActiveDocument;
				TextBox text = Start.Find<TextBox>(window);
				Assert.Equal("<styles/>", text.Text);
				Assert.Equal("styles.xml", window.Text);

				text.Text = "<edited/>";
				// Typing into the text box marks the window, and a Save that returns true clears
				// the mark and writes the text into the package.
				Assert.Equal("styles.xml*", window.Text);
				Assert.True(document.Save());
				Assert.Equal("styles.xml", window.Text);
				Assert.Equal("<edited/>", Encoding.UTF8.GetString(Start.ReadPart(path, "/word/styles.xml")));
			});
		}

		[Fact]
		public void SaveWritesTheActiveDocumentAndSaveAsPreselectsTheFilterAndRenamesTheNode()
		{
			Start.Run((form, answers) =>
			{
				string path = Start.MakePackage("test.dotx");
				Document document = Core.Application.Instance.Documents.Open(path);
				Tree(form).SelectedNode = Tree(form).Nodes[0];
				document.Properties.Title = "Saved";
				// The second menu item, Save, writes the document whose root node is selected.
				Menu(form).DropDownItems[1].PerformClick();
				Assert.False(document.IsDirty);
				Assert.Equal("Saved", Start.Title(path));

				string copy = Path.Combine(Path.GetDirectoryName(path), "copy.dotx");
				string[] fileType = Start.AnswerFileDialog(copy);
				Menu(form).DropDownItems[2].PerformClick();
				// For a .dotx the dialog opens with the WordProcessingML filter chosen, and
				// afterwards the document's path and its root label follow the new name.
				Assert.StartsWith("WordProcessingML Documents", fileType[0]);
				Assert.Equal(copy, document.Path);
				Assert.Equal("copy.dotx", Tree(form).Nodes[0].Text);
				Assert.Equal("Saved", Start.Title(copy));

				// A write that fails keeps the path; one that succeeds returns true.
				Assert.False(document.SaveAs(Path.Combine(Path.GetDirectoryName(path), "missing", "copy.dotx")));
				Assert.Equal(copy, document.Path);
				Assert.Equal("copy.dotx", Tree(form).Nodes[0].Text);
				// Saving back to the first path returns true.
				Assert.True(document.SaveAs(path));
			});
		}

		[Fact]
		public void SaveAsOnAPartWritesItsBytesToTheFileChosen()
		{
			Start.Run((form, answers) =>
			{
				string path = Start.MakePackage("test.docx");
				Core.Application.Instance.Documents.Open(path);
				TreeView tree = Tree(form);
				tree.Nodes[0].Expand();
				// This node is image1.png under document.xml.
				tree.SelectedNode = tree.Nodes[0].Nodes[0].Nodes[1];

				string target = Path.Combine(Path.GetDirectoryName(path), "extracted.png");
				Start.AnswerFileDialog(target);
				// The file written must match the part's bytes in the package.
				Start.Handle(Start.Find<DocumentInspector>(form), "SaveAsMenuItemClick", null, EventArgs.Empty);
				Assert.Equal(Start.ReadPart(path, "/word/media/image1.png"), File.ReadAllBytes(target));
			});
		}

		[Fact]
		public void ValidateReportsEachBrokenXmlPartOrThatNoneIs()
		{
			Start.Run((form, answers) =>
			{
				// This styles.xml holds "<styles>" with no end tag, so it is the only malformed
				// XML part.
				Core.Application.Instance.Documents.Open(Start.MakePackage("broken.docx", "<styles>"));
				Core.Application.Instance.Documents.Open(Start.MakePackage("sound.docx"));
				DocumentInspector explorer = Start.Find<DocumentInspector>(form);
				TreeView tree = Tree(form);

				tree.SelectedNode = tree.Nodes[0];
				// Validating from the root of broken.docx names styles.xml by its part name and
				// leaves document.xml out; validating document.xml of sound.docx finds no errors,
				// one message each.
				Start.Handle(explorer, "ValidateItem_Click", null, EventArgs.Empty);
				tree.SelectedNode = tree.Nodes[1].Nodes[0];
				Start.Handle(explorer, "ValidateItem_Click", null, EventArgs.Empty);

				Assert.Equal(2, answers.Messages.Count);
				Assert.StartsWith("/word/styles.xml: ", answers.Messages[0]);
				Assert.DoesNotContain("document.xml", answers.Messages[0]);
				Assert.Equal("No errors were found.", answers.Messages[1]);
			});
		}

		[Fact]
		public void RemoveDropsTheNodeAndDeletesThePartOnceNothingReachesIt()
		{
			Start.Run((form, answers) =>
			{
				string path = Start.MakePackage("test.docx");
				Document document = Core.Application.Instance.Documents.Open(path);
				TreeView tree = Tree(form);
				tree.Nodes[0].Expand();
				TreeNode documentNode = tree.Nodes[0].Nodes[0];
				// The context menu is only reachable once it is painted, so MenuSpy records it as
				// the renderer and DoEvents lets the paint happen.
				MenuSpy spy = new MenuSpy();
				ToolStripManager.Renderer = spy;

				Action<TreeNode> remove = node =>
				{
					Start.Handle(Start.Find<DocumentInspector>(form), "DocumentTree_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 0, 0));
					System.Windows.Forms.Application.DoEvents();
					spy.Painted.OfType<ContextMenuStrip>().Last().Items.Cast<ToolStripItem>().Single(item => item.Text == "Remove").PerformClick();
				};
				// The first call removes styles.xml and the second image1.png, each being the
				// first child when removed.
				remove(documentNode.Nodes[0]);
				remove(documentNode.Nodes[0]);
				Assert.Equal(new[] { "http://example.com/", "data.bin" }, documentNode.Nodes.Cast<TreeNode>().Select(node => node.Text));
				Assert.Equal("test.docx*", tree.Nodes[0].Text);

				document.Save();
				// styles.xml stays in the saved file because the package still reaches it through
				// its own rId2, while image1.png was reached only from document.xml.
				Assert.NotNull(Start.ReadPart(path, "/word/styles.xml"));
				Assert.Null(Start.ReadPart(path, "/word/media/image1.png"));
			});
		}

		[Fact]
		public void CloseAsksAboutUnsavedChangesThenDropsTheNodeTheEditorsAndTheProperties()
		{
			Start.Run((form, answers) =>
			{
				string path = Start.MakePackage("test.docx");
				Document document = Core.Application.Instance.Documents.Open(path);
				DocumentInspector explorer = Start.Find<DocumentInspector>(form);
				TreeView tree = Tree(form);
				Core.Application.Instance.Editors.Open(document.DocumentParts.First()).Show();
				tree.SelectedNode = tree.Nodes[0];
				document.Properties.Title = "Closed";

				// Cancel keeps the node and uses up the one reply.
				answers.Replies.Enqueue(DialogResult.Cancel);
				Start.Handle(explorer, "CloseMenuItem_Click", null, EventArgs.Empty);
				Assert.Single(tree.Nodes);
				Assert.Empty(answers.Replies);

				answers.Replies.Enqueue(DialogResult.No);
				Start.Handle(explorer, "CloseMenuItem_Click", null, EventArgs.Empty);
				Assert.Empty(tree.Nodes);
				Assert.Null(Panel(form).ActiveDocument);
				Assert.Null(Start.Find<PropertyGrid>(form).SelectedObject);
				Assert.Null(Core.Application.Instance.ActiveDocument);

				// No closed without saving, so the file still has no title.
				Assert.Null(Start.Title(path));
				document = Core.Application.Instance.Documents.Open(path);
				document.Properties.Title = "Closed";
				tree.SelectedNode = tree.Nodes[0];
				// Yes saves before closing, so the title reaches the file.
				answers.Replies.Enqueue(DialogResult.Yes);
				Start.Handle(explorer, "CloseMenuItem_Click", null, EventArgs.Empty);
				Assert.Empty(tree.Nodes);
				Assert.Equal("Closed", Start.Title(path));

				// When the file can't be written, Yes keeps the document open with its changes.
				document = Core.Application.Instance.Documents.Open(path);
				document.Properties.Title = "Unsaved";
				tree.SelectedNode = tree.Nodes[0];
				// Deleting the folder makes the write fail.
				Directory.Delete(Path.GetDirectoryName(path), true);
				answers.Replies.Enqueue(DialogResult.Yes);
				Start.Handle(explorer, "CloseMenuItem_Click", null, EventArgs.Empty);
				Assert.Single(tree.Nodes);
				Assert.True(document.IsDirty);
			});
		}

		[Fact]
		public void AnEditorWindowShowsItsDirtStateAsksBeforeClosingAndSelectsItsPart()
		{
			Start.Run((form, answers) =>
			{
				Document document = Core.Application.Instance.Documents.Open(Start.MakePackage("test.docx"));
				Core.Application.Instance.Editors.Open(document.DocumentParts.First()).Show();
				XmlEditor first = (XmlEditor)Panel(form).ActiveDocument;
				Core.Application.Instance.Editors.Open(document.DocumentParts.Last()).Show();
				XmlEditor second = (XmlEditor)Panel(form).ActiveDocument;
				// Opening an editor selects its part in the tree, and showing the first window
				// again moves the selection back.
				Assert.Same(document.DocumentParts.Last(), Tree(form).SelectedNode.Tag);

				first.Show(Panel(form));
				Assert.Same(document.DocumentParts.First(), Tree(form).SelectedNode.Tag);

				Start.Find<TextBox>(second).Text = "<changed/>";
				Assert.Equal("styles.xml*", second.Text);
				// With unsaved text, Cancel keeps the window and No closes it without saving,
				// leaving one editor and a document that is not dirty.
				answers.Replies.Enqueue(DialogResult.Cancel);
				second.Close();
				Assert.False(second.IsDisposed);
				answers.Replies.Enqueue(DialogResult.No);
				second.Close();
				Assert.True(second.IsDisposed);
				Assert.Equal(1, Core.Application.Instance.Editors.Count);
				Assert.False(document.IsDirty);
			});
		}

		[Fact]
		public void ClosingTheWindowClosesEveryDocumentUnlessTheUserCancels()
		{
			Start.Run((form, answers) =>
			{
				Document document = Core.Application.Instance.Documents.Open(Start.MakePackage("test.docx"));
				Core.Application.Instance.Documents.Open(Start.MakePackage("other.docx"));
				document.Properties.Title = "Unsaved";

				// Only test.docx has unsaved changes, so one reply is queued per close: Cancel
				// keeps the window and both documents, and No closes both.
				answers.Replies.Enqueue(DialogResult.Cancel);
				form.Close();
				Assert.False(form.IsDisposed);
				Assert.Equal(2, Core.Application.Instance.Documents.Count);

				answers.Replies.Enqueue(DialogResult.No);
				form.Close();
				Assert.True(form.IsDisposed);
				Assert.Equal(0, Core.Application.Instance.Documents.Count);
			});
		}

		private static ToolStripMenuItem Menu(MainForm form)
		{
			return (ToolStripMenuItem)form.MainMenuStrip.Items[0];
		}

		private static TreeView Tree(MainForm form)
		{
			// The tree and the dock panel are private fields, read by reflection.
			return Start.Field<TreeView>(Start.Find<DocumentInspector>(form), "_documentTree");
		}

		private static DockPanel Panel(MainForm form)
		{
			return Start.Field<DockPanel>(form, "dockPanel1");
		}
	}
}
