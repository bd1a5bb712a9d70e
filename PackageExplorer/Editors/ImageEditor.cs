/*
 * Shows an image decoded from a stream at its natural size inside a scrolling panel that fills the
 * editor window.
 */
using System.Windows.Forms;
using System.Drawing;
using WeifenLuo.WinFormsUI;
using PackageExplorer.Core;

namespace PackageExplorer.Editors
{
    using System.IO;

    class ImageEditor : EditorWindow
    {
        PictureBox _pictureBox;
        public ImageEditor(DockPanel panel, PackageExplorer.Core.Editor editor)
            : base(panel, editor)
        {
            _pictureBox = new PictureBox();
            // AutoSize sizes the picture box to the image, so the panel's AutoScroll adds scroll
            // bars for larger images.
            _pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;

            Panel panel1 = new Panel();
            panel1.AutoScroll = true;
            panel1.Controls.Add(_pictureBox);
            panel1.Dock = DockStyle.Fill;

            this.Controls.Add(panel1);
        }

        public override void LoadFromStream(Stream stream)
        {
            _pictureBox.Image = Image.FromStream(stream);
        }
    }
}
