/*
 * Hosts an Editor as a dockable window and keeps the two in step. The constructor subscribes to
 * four Editor events: activation and showing both show the window in the saved DockPanel, IsDirty
 * changes rewrite the title, and Closed detaches every handler and closes the window. Closing the
 * window from the UI is redirected to Editor.Close, so the editor drives shutdown. Subclasses
 * supply content through LoadFromStream and may expose it through GetDataStream.
 */
namespace PackageExplorer.Editors
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Windows.Forms;
    using PackageExplorer.Core;
    using WeifenLuo.WinFormsUI;

    #endregion

    public abstract class EditorWindow : DockContent, IEditingControl
    {
        private Editor _editor;
        private DockPanel _panel;

        public EditorWindow(DockPanel panel, Editor editor)
        {
            _editor = editor;
            _editor.Activated += this.Editor_Activated;
            _editor.Showed += this.Editor_Showed;
            _editor.Closed += this.Editor_Closed;
            _editor.PropertyChanged += this.Editor_PropertyChanged;
            _panel = panel;
            this.Text = CreateTitle(_editor.IsDirty);
            this.DockableAreas = DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document;
        }

        public Editor Editor
        {
            get
            {
                return _editor;
            }
        }

        public event EventHandler ContentChanged;

        public virtual Stream GetDataStream()
        {
            return null;
        }

        public abstract void LoadFromStream(Stream stream);

        protected override string GetPersistString()
        {
            return null;
        }

        /// <summary>
        /// While an editor is attached, the close is cancelled and handed to Editor.Close. Once
        /// Editor_Closed has set _editor to null, its own Close call passes through here
        /// uncancelled and the window actually closes.
        /// </summary>
        protected sealed override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_editor != null)
            {
                _editor.Close();
                e.Cancel = true;
            }
        }

        protected virtual void OnContentChanged(EventArgs e)
        {
            this.ContentChanged?.Invoke(this, e);
        }

        private void Editor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, nameof(_editor.IsDirty), StringComparison.InvariantCultureIgnoreCase))
            {
                this.Text = CreateTitle(_editor.IsDirty);
            }
        }

        private void Editor_Activated(object sender, EventArgs e)
        {
            this.Show(_panel);
        }

        /// <summary>
        /// Handlers are removed and _editor is cleared before Close, so the OnFormClosing path sees
        /// null and does not route back into the editor.
        /// </summary>
        private void Editor_Closed(object sender, EventArgs e)
        {
            _editor.Activated -= this.Editor_Activated;
            _editor.Showed -= this.Editor_Showed;
            _editor.Closed -= this.Editor_Closed;
            _editor.PropertyChanged -= this.Editor_PropertyChanged;
            _editor = null;
            this.Close();
        }

        private void Editor_Showed(object sender, EventArgs e)
        {
            this.Show(_panel);
        }

        /// <summary>
        /// For an editor titled Foo, a dirty state yields Foo* and a clean one Foo.
        /// </summary>
        private string CreateTitle(bool isDirty)
        {
            string title = _editor.Title;
            if (isDirty)
            {
                title += "*";
            }
            return title;
        }
    }
}
