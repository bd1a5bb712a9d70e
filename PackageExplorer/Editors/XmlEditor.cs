namespace PackageExplorer.Editors
{
    #region Using Directives

    using System;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using PackageExplorer.Core;
    using WeifenLuo.WinFormsUI;

    #endregion

    /// <summary>
    /// Shows a part's text for editing. An edit raises ContentChanged, and the edited text is what
    /// the editor saves into the part.
    /// </summary>
    internal class XmlEditor : EditorWindow
    {
        private TextBox _textBox;
        private bool _loading;

        public XmlEditor(DockPanel panel, Editor editor)
            : base(panel, editor)
        {
            _textBox = new TextBox();
            _textBox.Dock = DockStyle.Fill;
            _textBox.Multiline = true;
            _textBox.WordWrap = false;
            _textBox.ScrollBars = ScrollBars.Both;
            _textBox.Font = new Font(FontFamily.GenericMonospace, 10);
            _textBox.TextChanged += this.TextBox_TextChanged;

            this.Controls.Add(_textBox);
        }

        public override Stream GetDataStream()
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(_textBox.Text));
        }

        /// <summary>
        /// An external part has no stream, and so no text to edit.
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            _textBox.ReadOnly = (stream == null);
            if (stream != null)
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    _loading = true;
                    _textBox.Text = reader.ReadToEnd();
                    _loading = false;
                }
            }
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            // Loading the part is no edit.
            if (!_loading)
            {
                this.OnContentChanged(EventArgs.Empty);
            }
        }
    }
}
