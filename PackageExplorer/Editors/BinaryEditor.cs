/*
 * Shows a stream's bytes as dash-separated hexadecimal pairs in a read-only, scrolling,
 * fixed-width-font text box that fills the editor window. LoadFromStream reads the stream in
 * 1024-byte chunks, joins their hex text and cuts it to 32000 characters before display.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;

using WeifenLuo.WinFormsUI;
using System.Drawing;

using PackageExplorer.Core;

namespace PackageExplorer.Editors
{
    class BinaryEditor : EditorWindow
    {
        TextBox _hexTextBox;

        public BinaryEditor(DockPanel panel, PackageExplorer.Core.Editor editor)
            : base(panel, editor)
        {
            _hexTextBox = new TextBox();
            _hexTextBox.Dock = DockStyle.Fill;
            _hexTextBox.Multiline = true;
            _hexTextBox.ReadOnly = true;
            _hexTextBox.BackColor = Color.White;
            _hexTextBox.Font = new Font("Lucida Console", 12);
            _hexTextBox.ScrollBars = ScrollBars.Both;

            this.Controls.Add(_hexTextBox);        
        }

        public override void LoadFromStream(Stream stream)
        {

            StringBuilder text = new StringBuilder();

            // Disposing the reader at the end of this block also closes the stream passed in.
            using (BinaryReader reader = new BinaryReader(stream))
            {
                const int size = 1024;
                byte[] buffer = new byte[size];

                // The loop stops when Read returns 0 at end of stream, so an empty stream leaves
                // the box empty.
                int read = reader.Read(buffer, 0, size);

                while (read > 0)
                {
                    // BitConverter writes each chunk as "AB-CD-EF", with no dash after the last
                    // byte, so a dash goes between consecutive chunks.
                    if (text.Length > 0)
                    {
                        text.Append('-');
                    }
                    text.Append(BitConverter.ToString(buffer, 0, read));

                    read = reader.Read(buffer, 0, size);
                }
            }

            // The limit counts characters, not bytes: n bytes take 3n-1 characters, so 10667 bytes
            // fill exactly 32000, and a cut may split a pair.
            if (text.Length > 32000)
            {
                text = text.Remove(32000, text.Length - 32000);
            }

            _hexTextBox.Text = text.ToString();
        }
    }
}
