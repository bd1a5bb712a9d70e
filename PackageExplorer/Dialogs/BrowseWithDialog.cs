/*
 * Lists editors by name and keeps their IDs in a parallel list, so the list box index of the
 * chosen name picks the ID. OK stays disabled until a row is selected, and a double click presses
 * OK. Enter and Escape act as OK and Cancel through the form's accept and cancel buttons.
 */
namespace PackageExplorer.Dialogs
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    #endregion

    /// <summary>
    /// Asks which editor to open a part in. OK is enabled only once an editor is chosen.
    /// </summary>
    internal class BrowseWithDialog : Form
    {
        private ListBox _editorList;
        private Button _okButton;
        /// <summary>
        /// Kept in the same order as the list box items, since AddEditor appends to both.
        /// </summary>
        private List<Guid> _editorIds = new List<Guid>();

        public BrowseWithDialog()
        {
            _editorList = new ListBox();
            _editorList.SetBounds(8, 8, 264, 100);
            // The handler uses _okButton, which is set just below; the handler only runs once
            // items have been added after construction.
            _editorList.SelectedIndexChanged += (sender, e) => _okButton.Enabled = (_editorList.SelectedIndex >= 0);
            _editorList.DoubleClick += (sender, e) => _okButton.PerformClick();

            _okButton = new Button();
            _okButton.Text = "OK";
            _okButton.Enabled = false;
            _okButton.DialogResult = DialogResult.OK;
            _okButton.SetBounds(116, 116, 75, 23);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(197, 116, 75, 23);

            this.Text = "Browse with";
            this.ClientSize = new Size(280, 147);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.AcceptButton = _okButton;
            this.CancelButton = cancelButton;
            this.Controls.AddRange(new Control[] { _editorList, _okButton, cancelButton });
        }

        public Guid SelectedID
        {
            get
            {
                // Meant for after OK, which needs a selection; with no selection SelectedIndex is
                // -1 and the lookup throws.
                return _editorIds[_editorList.SelectedIndex];
            }
        }

        public void AddEditor(string name, Guid id)
        {
            _editorList.Items.Add(name);
            _editorIds.Add(id);
        }
    }
}
