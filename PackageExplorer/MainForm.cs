/*
 * Hosts the application's docking window: it builds the File menu, shows the "Document Explorer"
 * and "Properties" tool windows, and creates an editor window whenever the core application adds
 * an editor. Open and Save As requests raised through the core application's Events are answered
 * here with file dialogs, whose filter string and preselected filter both come from one static
 * list of filters. The window's size and location are written to settings as they change, its
 * state when it closes, and all are applied again once the settings load in OnCreateControl.
 * Closing is cancelled when the application's Quit returns false.
 */
namespace PackageExplorer {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    using PackageExplorer.Core;
    using PackageExplorer.Editors;
    using PackageExplorer.Inspectors;
    using WeifenLuo.WinFormsUI;

    public class MainForm : Form {
        private IContainer components;
        private ToolStripContainer toolStripContainer1;
        private DockPanel dockPanel1;

        /// <summary>
        /// Order matters: the position plus one is the dialog's FilterIndex, and the last entry
        /// must be the catch-all, because GetFilterIndexForExtension skips it and falls back to its
        /// position.
        /// </summary>
        private static List<FileFilter> _fileFilters;

        /// <summary>
        /// Fills the shared filter list once, before the first MainForm is built.
        /// </summary>
        static MainForm() {
            _fileFilters = new List<FileFilter>();
            _fileFilters.Add(new FileFilter("All Open XML Documents", "*.docx;*.docm;*.xlsx;*.xlsm;*.pptx;*.pptm"));
            _fileFilters.Add(new FileFilter("WordProcessingML Documents", "*.docx;*.docm;*.dotx;*.dotm"));
            _fileFilters.Add(new FileFilter("SpreadsheetML Documents", "*.xlsx;*.xlsm;*.xltx;*.xltm;*.xlsb;*.xlam"));
            _fileFilters.Add(new FileFilter("PresentationML Documents", "*.pptx;*.pptm;*.potx;*.potm;*.thmx;*.ppsx;*.ppsm"));
            _fileFilters.Add(new FileFilter("All Files", "*.*"));
        }

        public MainForm() {
            this.InitializeComponent();

            // Each tool window shows itself in the dock panel when its inspector is shown.
            var documentExplorer = new Inspector(this, "Document Explorer");
            new DocumentInspector(this.dockPanel1, documentExplorer);
            documentExplorer.Show();
            var properties = new Inspector(this, "Properties");
            new PropertyInspector(this.dockPanel1, properties);
            properties.Show();

            // From here on, every editor the application adds gets a window through
            // Editors_ItemAdded.
            PackageExplorer.Core.Application.Instance.Editors.ItemAdded += this.Editors_ItemAdded;
            // Activating an editor's window activates the editor, so the tree selects its part.
            this.dockPanel1.ActiveDocumentChanged += (sender, e) => (this.dockPanel1.ActiveDocument as EditorWindow)?.Editor?.Activate();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.toolStripContainer1 = new ToolStripContainer();
            this.dockPanel1 = new DockPanel();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.dockPanel1);
            this.toolStripContainer1.ContentPanel.Size = new Size(792, 492);
            this.toolStripContainer1.Dock = DockStyle.Fill;
            this.toolStripContainer1.Location = new Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new Size(792, 566);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // File menu
            // 
            MenuStrip menuStrip = new MenuStrip();
            ToolStripMenuItem fileMenuItem = new ToolStripMenuItem("&File");
            // The shortcut keys are set as properties: Mono drops the constructor's.
            ToolStripMenuItem openMenuItem = new ToolStripMenuItem("&Open...", null, (sender, e) => PackageExplorer.Core.Application.Instance.Events.ShowOpenFileDialog());
            openMenuItem.ShortcutKeys = Keys.Control | Keys.O;
            ToolStripMenuItem saveMenuItem = new ToolStripMenuItem("&Save", null, (sender, e) => PackageExplorer.Core.Application.Instance.ActiveDocument?.Save());
            saveMenuItem.ShortcutKeys = Keys.Control | Keys.S;
            fileMenuItem.DropDownItems.Add(openMenuItem);
            fileMenuItem.DropDownItems.Add(saveMenuItem);
            fileMenuItem.DropDownItems.Add(new ToolStripMenuItem("Save &As...", null, (sender, e) => PackageExplorer.Core.Application.Instance.Events.ShowSaveAsFileDialog()));
            menuStrip.Items.Add(fileMenuItem);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(menuStrip);
            this.MainMenuStrip = menuStrip;
            // 
            // dockPanel1
            // 
            this.dockPanel1.ActiveAutoHideContent = null;
            this.dockPanel1.Dock = DockStyle.Fill;
            this.dockPanel1.DocumentStyle = DocumentStyles.DockingWindow;
            this.dockPanel1.Font = new Font("Tahoma", 11F, FontStyle.Regular, GraphicsUnit.World);
            this.dockPanel1.Location = new Point(0, 0);
            this.dockPanel1.Name = "dockPanel1";
            this.dockPanel1.Size = new Size(792, 492);
            this.dockPanel1.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(792, 566);
            this.Controls.Add(this.toolStripContainer1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Package Explorer";
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The SettingsLoaded handler is attached before Reload, so the reload below is what
        /// restores the window.
        /// </summary>
        protected override void OnCreateControl() {
            PackageExplorer.Properties.Settings.Default.SettingsLoaded += (sender, e) => {
                try {
                    this.Location = PackageExplorer.Properties.Settings.Default.WindowLocation;
                    this.Size = PackageExplorer.Properties.Settings.Default.WindowSize;
                    
                    var state = PackageExplorer.Properties.Settings.Default.WindowState;
                    this.WindowState = (state == FormWindowState.Minimized) ? FormWindowState.Normal : state;    // avoid starting minimized since that would just be weird

                    this.StartPosition = PackageExplorer.Properties.Settings.Default.WindowStartPosition;
                    if (this.StartPosition == FormStartPosition.CenterScreen) {
                        // if the initial form size was center screen, then reset the start position to manual;
                        // so that on next launch it appears where it was closed last time
                        PackageExplorer.Properties.Settings.Default.WindowStartPosition = FormStartPosition.Manual;
                    }
                } catch (Exception) {
                    // if we can't load the previous window size/position/state for some reason, just ignore, and the default will get used
                }
            };
            // Reload only drops the cached values; the read after it loads them again and raises
            // SettingsLoaded, which applies the saved window state through the handler above.
            PackageExplorer.Properties.Settings.Default.Reload();
            _ = PackageExplorer.Properties.Settings.Default.WindowState;

            // These handlers let the menu items, which only raise events, reach the dialogs below.
            PackageExplorer.Core.Application.Instance.Events.OpenFileDialog += (sender, e) => this.ShowOpenFileDialog();
            PackageExplorer.Core.Application.Instance.Events.SaveAsFileDialog += (sender, e) => this.ShowSaveAsDialog();

            base.OnCreateControl();
        }

        protected override void OnClosing(CancelEventArgs e) {
            // When Quit reports false the form stays open, and OnClosed does not run, so the
            // window state is not saved.
            e.Cancel = !PackageExplorer.Core.Application.Instance.Quit();
            base.OnClosing(e);
        }

        protected override void OnSizeChanged(EventArgs e) {
            // Size is only saved while not minimized, so the stored value stays that of the last
            // visible window.
            if (this.WindowState != FormWindowState.Minimized) {
                PackageExplorer.Properties.Settings.Default.WindowSize = this.Size;
            }
            base.OnSizeChanged(e);
        }

        protected override void OnLocationChanged(EventArgs e) {
            // Same rule as OnSizeChanged, for the position.
            if (this.WindowState != FormWindowState.Minimized) {
                PackageExplorer.Properties.Settings.Default.WindowLocation = this.Location;
            }
            base.OnLocationChanged(e);
        }

        protected override void OnClosed(EventArgs e) {
            var state = (this.WindowState == FormWindowState.Minimized) ? FormWindowState.Normal : this.WindowState;    // avoid setting minimized since that would just be weird
            // State is written only once, at close, while size and location are written on every
            // change.
            PackageExplorer.Properties.Settings.Default.WindowState = state;
            base.OnClosed(e);
        }
        
        private void Editors_ItemAdded(object sender, ItemEventArgs<Editor> e) {
            // The window of the editor's kind is made over the dock panel and loaded from the part.
            EditorWindow window;
            if (e.Item.EditorID == SystemGuids.XmlEditor) {
                window = new XmlEditor(this.dockPanel1, e.Item);
            } else if (e.Item.EditorID == SystemGuids.BrowserEditor) {
                window = new BrowserEditor(this.dockPanel1, e.Item);
            } else if (e.Item.EditorID == SystemGuids.ImageEditor) {
                window = new ImageEditor(this.dockPanel1, e.Item);
            } else {
                // Any editor ID not matched above gets the binary editor.
                window = new BinaryEditor(this.dockPanel1, e.Item);
            }
            // Attach hands the finished window to the editor.
            e.Item.Attach(window);
        }

        /// <summary>
        /// Opens each chosen file in turn; if the dialog is cancelled nothing is opened.
        /// </summary>
        private void ShowOpenFileDialog() {
            using (OpenFileDialog dialog = new OpenFileDialog()) {
                dialog.Multiselect = true;
                dialog.Filter = BuildFileFilter();
                if (dialog.ShowDialog() == DialogResult.OK) {
                    foreach (string filename in dialog.FileNames) {
                        PackageExplorer.Core.Application.Instance.Documents.Open(filename);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no active document; otherwise the dialog starts on the
        /// current file name and on the filter matching its extension.
        /// </summary>
        private void ShowSaveAsDialog() {
            var currentDocument = PackageExplorer.Core.Application.Instance.ActiveDocument;
            if (currentDocument != null) {
                using (SaveFileDialog dialog = new SaveFileDialog()) {         
                    dialog.Filter = BuildFileFilter();
                    dialog.FileName = currentDocument.Filename;
                    dialog.FilterIndex = GetFilterIndexForExtension(Path.GetExtension(currentDocument.Filename));
                    if (dialog.ShowDialog() == DialogResult.OK) {
                        PackageExplorer.Core.Application.Instance.ActiveDocument.SaveAs(dialog.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Maps an extension to a dialog FilterIndex, which starts at 1. For example ".DOCX"
        /// becomes ".docx", and "*.docx" is found in the first filter, so it returns 1. ".xlsb" is
        /// not in the first filter but is in the third, so it returns 3. ".txt" matches none, so it
        /// returns 5, the All Files entry.
        /// </summary>
        private int GetFilterIndexForExtension(string extension) {
            int result = -1;
            extension = extension.ToLower();
            // filter index is a deliberately weirdly-one-based index
            for (int i = 0; i < _fileFilters.Count-1; i++) {    // ignore the last filter, "All files", when searching
                // Patterns are compared whole after splitting on ';', and the first filter that
                // holds the pattern wins, so ".docx" picks "All Open XML Documents" rather than
                // the WordProcessingML entry.
                if (Array.IndexOf(_fileFilters[i].Filter.Split(';'), "*" + extension) >= 0) {
                    result = i + 1; // vagaries of filter index
                    break;
                }
            }

            if (result == -1) {
                result = _fileFilters.Count;    // if not found, fallback to the All Files filter
            }

            return result; 
        }

        /// <summary>
        /// Builds the alternating description|pattern string the dialog's Filter property expects,
        /// with the entries joined by "|". The last entry, for example, adds "All Files(*.*)|*.*".
        /// An empty list gives an empty string.
        /// </summary>
        private string BuildFileFilter() {
            var filterBuilder = new StringBuilder();
            if (_fileFilters.Count > 0) {
                AddFileFilter(filterBuilder, _fileFilters[0]);

                for (int i = 1; i < _fileFilters.Count; i++) {
                    filterBuilder.Append("|");
                    AddFileFilter(filterBuilder, _fileFilters[i]);
                }
            }
            return filterBuilder.ToString();
        }

        private void AddFileFilter(StringBuilder filterBuilder, FileFilter filter) {
            // The pattern list appears twice: in brackets within the visible title, and again as
            // the pattern the dialog uses.
            filterBuilder.AppendFormat("{0}({1})|{1}", filter.Title, filter.Filter);
        }

        /// <summary>
        /// A read-only pair of a display title and a ';'-separated list of wildcard patterns.
        /// </summary>
        private struct FileFilter {
            string _title;
            public string Title { get { return _title; } }

            string _filter;
            public string Filter { get { return _filter; } }
            
            public FileFilter(string title, string filter) {
                _title = title;
                _filter = filter;
            }

        }
    }
}
