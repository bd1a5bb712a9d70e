/*
 * Shows every open Document as a root tree node with its DocumentPart children below it, and
 * routes user actions on those nodes to the application. Node depth decides the tag type: level 0
 * nodes carry a Document and deeper nodes carry a DocumentPart, so most handlers branch on Level
 * before casting. Selecting a node activates its document and publishes the tag to
 * ISelectionService, and when the primary editor changes, the matching node is selected in turn.
 * Part nodes below the first level are created lazily on expand, and toolbar and context menu
 * commands open, save, validate, remove or close what a node holds.
 */
namespace PackageExplorer.Inspectors
{
    #region Using Directives

    using System;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Windows.Forms;
    using PackageExplorer.Core;
    using PackageExplorer.Dialogs;
    using PackageExplorer.Properties;
    using WeifenLuo.WinFormsUI;

    #endregion

    internal class DocumentInspector : InspectorWindow
    {
        private TreeView _documentTree;
        /// <summary>
        /// Bit set of DisplayModes toggled by the toolbar drop-down. It starts as None, so labels
        /// show only part titles.
        /// </summary>
        private DisplayModes _displayModes;

        public DocumentInspector(DockPanel panel, Core.Inspector inspector)
            : base(panel, inspector)
        {
        }

        /// <summary>
        /// Editors.SelectionChanged is subscribed here, alongside creation of the tree, so a change
        /// of primary editor can drive the tree selection.
        /// </summary>
        protected override Control CreateContentControl()
        {
            _documentTree = new TreeView();
            _documentTree.NodeMouseClick += DocumentTree_NodeMouseClick;
            _documentTree.BeforeExpand += DocumentTree_BeforeExpand;
            _documentTree.NodeMouseDoubleClick += DocumentTree_NodeMouseDoubleClick;
            _documentTree.AfterSelect += DocumentTree_AfterSelect;

            Core.Application.Instance.Editors.SelectionChanged += Editors_SelectionChanged;
            return _documentTree;
        }

        /// <summary>
        /// Each display menu item carries its DisplayModes flag in Tag, and both items share one
        /// click handler that reads the flag back. The Xml and IE buttons open the selected part in
        /// the editor whose guid they pass to Editors.Open.
        /// </summary>
        protected override void PopulateToolStrip(ToolStrip strip)
        {
            ToolStripDropDownButton displayMenuItem = new ToolStripDropDownButton();
            displayMenuItem.Image = Resources.ShowRelationships;

            ToolStripMenuItem relationshipItem = new ToolStripMenuItem("Relationship IDs", null, DisplayTypeButton_Click);
            ToolStripMenuItem directoryItem = new ToolStripMenuItem("Directories", null, DisplayTypeButton_Click);
            relationshipItem.Tag = DisplayModes.Relationships;
            directoryItem.Tag = DisplayModes.Directories;

            displayMenuItem.DropDownItems.Add(relationshipItem);
            displayMenuItem.DropDownItems.Add(directoryItem);
            strip.Items.Add(displayMenuItem);

            strip.Items.Add(new ToolStripSeparator());

            ToolStripButton xmlButton = new ToolStripButton("Xml");
            xmlButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            xmlButton.Image = Resources.BrowseWithXml;
            xmlButton.ToolTipText = "Open part in xml editor";
            xmlButton.Click += BrowseWithXmlButton_Click;
            strip.Items.Add(xmlButton);

            ToolStripButton webButton = new ToolStripButton("IE");
            webButton.Click += BrowseWithIEButton_Click;
            webButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            webButton.ToolTipText = "Open part in web browser";
            webButton.Image = Resources.BrowseWithWeb;
            strip.Items.Add(webButton);
        }

        /// <summary>
        /// Documents already open are added before ItemAdded is subscribed, so each existing
        /// document gets one root node and later ones arrive through the event.
        /// </summary>
        protected override void OnCreateControl()
        {
            foreach (Document document in Core.Application.Instance.Documents)
            {
                this.AddDocument(document);
            }
            Core.Application.Instance.Documents.ItemAdded += Documents_ItemAdded;
            Core.Application.Instance.Documents.ItemRemoved += Documents_ItemRemoved;
            base.OnCreateControl();
        }

        /// <summary>
        /// XOR flips just the clicked flag. With Relationships set (1), clicking Directories gives
        /// 1 ^ 2 = 3, and clicking Relationships again gives 3 ^ 1 = 2. The item's checkmark is
        /// flipped to match, then every existing part label is rebuilt.
        /// </summary>
        private void DisplayTypeButton_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            menuItem.Checked = !menuItem.Checked;

            _displayModes ^= (DisplayModes)menuItem.Tag;
            RefreshTree();
        }

        /// <summary>
        /// Level &gt; 0 limits the command to part nodes, since only those carry a DocumentPart
        /// tag.
        /// </summary>
        private void BrowseWithXmlButton_Click(object sender, EventArgs e)
        {
            if ((_documentTree.SelectedNode != null) && (_documentTree.SelectedNode.Level > 0))
            {
                DocumentPart documentPart = (DocumentPart)_documentTree.SelectedNode.Tag;

                Editor editor = Core.Application.Instance.Editors.Open(SystemGuids.XmlEditor, documentPart);
                editor.Show();
            }
        }

        private void BrowseWithIEButton_Click(object sender, EventArgs e)
        {
            if ((_documentTree.SelectedNode != null) && (_documentTree.SelectedNode.Level > 0))
            {
                DocumentPart documentPart = (DocumentPart)_documentTree.SelectedNode.Tag;

                Editor editor = Core.Application.Instance.Editors.Open(SystemGuids.BrowserEditor, documentPart);
                editor.Show();
            }
        }

        /// <summary>
        /// A right-click first moves the selection to the clicked node, so the menu commands, which
        /// act on SelectedNode, target it. A new menu is built on each click: internal parts get
        /// browse, save, validate and remove, external parts get no items, and roots get close and
        /// validate.
        /// </summary>
        private void DocumentTree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                //select the item under the mouse
                if (!e.Node.IsSelected)
                {
                    _documentTree.SelectedNode = e.Node;
                    // DoEvents handles queued window messages, such as the repaint of the new
                    // selection, before the menu opens.
                    System.Windows.Forms.Application.DoEvents();
                }

                ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
                if (e.Node.Level > 0)
                {
                    if (((DocumentPart)e.Node.Tag).IsInternal)
                    {
                        ToolStripMenuItem browseWithItem = new ToolStripMenuItem("Browse with...");
                        browseWithItem.Click += BrowseWithMenuItem_Click;
                        contextMenuStrip.Items.Add(browseWithItem);

                        ToolStripMenuItem saveAsItem = new ToolStripMenuItem("Save as...");
                        saveAsItem.Click += SaveAsMenuItemClick;
                        contextMenuStrip.Items.Add(saveAsItem);

                        ToolStripMenuItem validateItem = new ToolStripMenuItem("Validate");
                        validateItem.Click += ValidateItem_Click;
                        contextMenuStrip.Items.Add(validateItem);

                        ToolStripMenuItem removeItem = new ToolStripMenuItem("Remove");
                        removeItem.Click += RemoveItem_Click;
                        contextMenuStrip.Items.Add(removeItem);
                    }
                }
                else
                {
                    ToolStripMenuItem closeMenuItem = new ToolStripMenuItem("&Close");
                    closeMenuItem.Click += CloseMenuItem_Click;
                    contextMenuStrip.Items.Add(closeMenuItem);

                    ToolStripMenuItem validateItem = new ToolStripMenuItem("Validate");
                    validateItem.Click += ValidateItem_Click;
                    contextMenuStrip.Items.Add(validateItem);
                }
                // e.Location is relative to the tree control, so the tree's PointToScreen places the
                // menu at the click point.
                contextMenuStrip.Show(_documentTree.PointToScreen(e.Location));
            }
        }

        /// <summary>
        /// Either node kind activates the owning document. The node's tag, a Document or a
        /// DocumentPart, then becomes the single selected component that PropertyInspector
        /// displays.
        /// </summary>
        private void DocumentTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Level == 0)
            {
                ((Document)e.Node.Tag).Activate();
            }
            else
            {
                ((DocumentPart)e.Node.Tag).Document.Activate();
            }

            ISelectionService selectionService = (ISelectionService)Core.Services.ServiceManager.Services[typeof(ISelectionService)];
            selectionService.SetSelectedComponents(new object[] { e.Node.Tag });
        }

        /// <summary>
        /// Expanding a node fills in its grandchildren, so each visible child can show an expand
        /// glyph when it has parts. A child is filled only when its node count differs from its
        /// part count: a part with two children and an empty node gets two new nodes, while a node
        /// already holding two is left alone.
        /// </summary>
        private void DocumentTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            foreach (TreeNode childNode in e.Node.Nodes)
            {
                DocumentPart documentPart = (DocumentPart)childNode.Tag;
                if (childNode.Nodes.Count != documentPart.DocumentParts.Count)
                {
                    foreach (DocumentPart child in documentPart.DocumentParts)
                    {
                        childNode.Nodes.Add(CreateDocumentPartNode(child));
                    }
                }
            }
        }

        /// <summary>
        /// Double-click uses the one-argument Editors.Open, which takes no editor guid, unlike the
        /// toolbar buttons. Root nodes are ignored.
        /// </summary>
        private void DocumentTree_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Level > 0)
            {
                DocumentPart part = (DocumentPart)e.Node.Tag;
                Editor editor = Core.Application.Instance.Editors.Open(part);

                editor.Show();
            }
        }

        /// <summary>
        /// The tag of a root or a part node is cast to IValidatable, so this handler serves both
        /// context menus.
        /// </summary>
        private void ValidateItem_Click(object sender, EventArgs e)
        {
            if (_documentTree.SelectedNode != null)
            {
                ((IValidatable)_documentTree.SelectedNode.Tag).Validate();
            }
        }

        /// <summary>
        /// Removal goes through the parent's owner: the Document for a top-level part, or the
        /// parent DocumentPart otherwise. No node is removed here; nodes leave the tree through the
        /// ItemRemoved handlers hooked up in AddDocument and CreateDocumentPartNode.
        /// </summary>
        private void RemoveItem_Click(object sender, EventArgs e)
        {
            // The menu is only shown over a selected node, so SelectedNode is read without a null
            // check.
            if (_documentTree.SelectedNode.Level > 0)
            {
                DocumentPart part = (DocumentPart)_documentTree.SelectedNode.Tag;
                TreeNode parentNode = _documentTree.SelectedNode.Parent;
                if (parentNode.Level == 0)
                {
                    ((Document)parentNode.Tag).RemoveChildPart(part);
                }
                else
                {
                    ((DocumentPart)parentNode.Tag).RemoveChildPart(part);
                }
            }
        }

        private void CloseMenuItem_Click(object sender, EventArgs e)
        {
            if ((_documentTree.SelectedNode != null) && (_documentTree.SelectedNode.Level == 0))
            {
                ((Document)_documentTree.SelectedNode.Tag).Close();
            }
        }

        /// <summary>
        /// The dialog lists the two editor guids, and only an OK result opens the chosen one. The
        /// selected node is read again after the modal dialog closes.
        /// </summary>
        private void BrowseWithMenuItem_Click(object sender, EventArgs e)
        {
            if ((_documentTree.SelectedNode != null) && (_documentTree.SelectedNode.Level > 0))
            {
                using (BrowseWithDialog dialog = new BrowseWithDialog())
                {
                    dialog.StartPosition = FormStartPosition.CenterScreen;
                    dialog.AddEditor("Xml Editor", SystemGuids.XmlEditor);
                    dialog.AddEditor("Browser Editor", SystemGuids.BrowserEditor);

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        DocumentPart documentPart = (DocumentPart)_documentTree.SelectedNode.Tag;
                        Editor editor = Core.Application.Instance.Editors.Open(dialog.SelectedID, documentPart);
                        editor.Show();
                    }
                }
            }
        }

        /// <summary>
        /// The part's file name seeds the dialog. The result and the chosen name are kept so the
        /// dialog is disposed before any copying starts.
        /// </summary>
        private void SaveAsMenuItemClick(object sender, EventArgs e)
        {
            if ((_documentTree.SelectedNode != null) && (_documentTree.SelectedNode.Level > 0))
            {
                DocumentPart documentPart = (DocumentPart)_documentTree.SelectedNode.Tag;

                if (documentPart.IsInternal)
                {
                    DialogResult result;
                    string filename;

                    using (SaveFileDialog fileDialog = new SaveFileDialog())
                    {
                        fileDialog.FileName = Path.GetFileName(documentPart.Path);
                        result = fileDialog.ShowDialog();
                        filename = fileDialog.FileName;
                    }

                    if (result == DialogResult.OK)
                    {
                        // Copies the part in 1024-byte blocks until Read returns 0, so a 2500-byte
                        // part takes writes of 1024, 1024 and 452 bytes. FileMode.Create
                        // overwrites an existing file of that name.
                        using (Stream stream = documentPart.OpenReadStream())
                        {
                            using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                            {
                                byte[] block = new byte[1024];
                                int bytesRead = stream.Read(block, 0, block.Length);
                                while (bytesRead > 0)
                                {
                                    fileStream.Write(block, 0, bytesRead);
                                    bytesRead = stream.Read(block, 0, block.Length);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void Documents_ItemAdded(object sender, ItemEventArgs<Document> e)
        {
            this.AddDocument(e.Item);
        }

        private void Documents_ItemRemoved(object sender, ItemEventArgs<Document> e)
        {
            this.RemoveDocument(e.Item);
        }

        /// <summary>
        /// Only the root tagged with the editor's document is searched, depth first. Setting
        /// SelectedNode raises AfterSelect, which activates the document and republishes the
        /// selection. A part whose node has not yet been created by lazy expansion is not found,
        /// and the selection stays as it was.
        /// </summary>
        private void Editors_SelectionChanged(object sender, EventArgs e)
        {
            Editor editor = Core.Application.Instance.Editors.PrimarySelection;
            if (editor != null)
            {
                foreach (TreeNode rootNode in _documentTree.Nodes)
                {
                    if (rootNode.Tag == editor.DocumentPart.Document)
                    {
                        TreeNode treeNode = this.FindTreeNode(rootNode, editor.DocumentPart);
                        if (treeNode != null)
                        {
                            treeNode.EnsureVisible();
                            _documentTree.SelectedNode = treeNode;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the root node tagged with the document, or null when there is none. The loop
        /// runs to the end and keeps the last match.
        /// </summary>
        private TreeNode FindTreeNode(Document document)
        {
            TreeNode foundNode = null;
            foreach (TreeNode rootNode in _documentTree.Nodes)
            {
                if (rootNode.Tag == document)
                {
                    foundNode = rootNode;
                }
            }
            return foundNode;
        }

        private TreeNode FindTreeNode(TreeNode rootNode, DocumentPart tag)
        {
            return FindTreeNode(rootNode, tag, true);
        }

        /// <summary>
        /// Searches rootNode's children in order. With deep set, each non-matching child is
        /// searched recursively through the two-argument overload, which always searches deep. The
        /// removal handlers pass false to look only at direct children.
        /// </summary>
        private TreeNode FindTreeNode(TreeNode rootNode, DocumentPart tag, bool deep)
        {
            TreeNode foundNode = null;
            foreach (TreeNode node in rootNode.Nodes)
            {
                if (node.Tag == tag)
                {
                    foundNode = node;
                }
                else if (deep)
                {
                    foundNode = FindTreeNode(node, tag);
                }

                if (foundNode != null)
                {
                    break;
                }
            }
            return foundNode;
        }

        /// <summary>
        /// The root's label is the document's file name, and its first level of part nodes is built
        /// at once; deeper levels wait for BeforeExpand. The ItemRemoved lambda captures rootNode
        /// and removes only a direct child that matches the removed part.
        /// </summary>
        private void AddDocument(Document document)
        {
            TreeNode rootNode = new TreeNode();
            rootNode.Text = document.Filename;
            rootNode.Tag = document;
            document.ItemChanged += Document_ItemChanged;

            foreach (DocumentPart child in document.DocumentParts)
            {
                rootNode.Nodes.Add(CreateDocumentPartNode(child));
            }
            document.DocumentParts.ItemRemoved += (sender, e) =>
            {
                TreeNode node = FindTreeNode(rootNode, e.Item, false);
                if (node != null)
                {
                    rootNode.Nodes.Remove(node);
                }
            };
            _documentTree.Nodes.Add(rootNode);
        }

        /// <summary>
        /// Rebuilds the root label when the document changes and appends * while it is dirty, so
        /// report.docx with unsaved changes reads report.docx*.
        /// </summary>
        private void Document_ItemChanged(object sender, ItemEventArgs<ItemBase> e)
        {
            Document item = (Document)e.Item;

            TreeNode treeNode = this.FindTreeNode(item);

            string documentName = item.Filename;
            if (item.IsDirty)
            {
                documentName += "*";
            }

            treeNode.Text = documentName;
        }

        /// <summary>
        /// Unhooks ItemChanged, removes the first root tagged with the document, and clears the
        /// shared selection so PropertyInspector no longer shows it.
        /// </summary>
        private void RemoveDocument(Document document)
        {
            document.ItemChanged -= this.Document_ItemChanged;

            TreeNode foundNode = null;
            foreach (TreeNode rootNode in _documentTree.Nodes)
            {
                if (rootNode.Tag == document)
                {
                    foundNode = rootNode;
                    break;
                }
            }
            _documentTree.Nodes.Remove(foundNode);

            //and remove from selection
            ISelectionService selectionService = (ISelectionService)Core.Services.ServiceManager.Services[typeof(ISelectionService)];
            selectionService.SetSelectedComponents(null);
        }

        /// <summary>
        /// The new node's label follows the current display modes. Its lambda keeps the node's
        /// direct children in step with removals from the part's own DocumentParts.
        /// </summary>
        private TreeNode CreateDocumentPartNode(DocumentPart part)
        {
            TreeNode node = new TreeNode();
            this.UpdatePartNodeText(part, node);
            node.Tag = part;
            part.DocumentParts.ItemRemoved += (sender, e) =>
            {
                TreeNode foundNode = this.FindTreeNode(node, e.Item, false);
                if (foundNode != null)
                {
                    node.Nodes.Remove(foundNode);
                }
            };

            return node;
        }

        /// <summary>
        /// BeginUpdate suspends repainting while every label is rewritten, and the finally block
        /// makes sure EndUpdate runs even if a label update throws.
        /// </summary>
        private void RefreshTree()
        {
            _documentTree.BeginUpdate();
            try
            {
                foreach (TreeNode rootNode in _documentTree.Nodes)
                {
                    this.UpdateChildNodeText(rootNode);
                }
            }
            finally
            {
                _documentTree.EndUpdate();
            }
        }

        private void UpdateRootNodeText(TreeNode rootNode)
        {
            Document document = (Document)rootNode.Tag;
        }

        /// <summary>
        /// Walks all descendants of a node recursively but leaves the node's own text alone, so
        /// document root labels keep their file names.
        /// </summary>
        private void UpdateChildNodeText(TreeNode rootNode)
        {
            foreach (TreeNode node in rootNode.Nodes)
            {
                UpdatePartNodeText((DocumentPart)node.Tag, node);
                UpdateChildNodeText(node);
            }
        }

        /// <summary>
        /// Builds the label from optional prefixes followed by the title. Relationships adds the
        /// relationship ID and a dash. Directories, for internal parts only, adds the last folder
        /// of the part's path: a path of \a\b\c.xml has directory \a\b, whose last segment b gives
        /// the prefix b\ before the title.
        /// </summary>
        private void UpdatePartNodeText(DocumentPart part, TreeNode node)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if ((_displayModes & DisplayModes.Relationships) == DisplayModes.Relationships)
            {
                builder.Append(part.RelationshipID + " - ");
            }

            if (((_displayModes & DisplayModes.Directories) == DisplayModes.Directories) && part.IsInternal)
            {
                string directory = Path.GetDirectoryName(part.Path);
                string[] directoryItems = directory.Split(Path.DirectorySeparatorChar);

                builder.AppendFormat("{0}{1}", directoryItems[directoryItems.Length - 1], Path.DirectorySeparatorChar);
            }

            builder.Append(part.Title);

            node.Text = builder.ToString();
        }

        /// <summary>
        /// Flag values combine bitwise, so Relationships | Directories is 3 and shows both
        /// prefixes.
        /// </summary>
        [Flags]
        public enum DisplayModes
        {
            None = 0x00,
            Relationships = 0x01,
            Directories = 0x02
        }
    }
}
