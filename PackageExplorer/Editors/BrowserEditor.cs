namespace PackageExplorer.Editors
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Windows.Forms;
    using PackageExplorer.Core;
    using WeifenLuo.WinFormsUI;

    #endregion

    /// <summary>
    /// Shows a part in a WebBrowser control. An internal part is first written out to a temporary
    /// .xml file.
    /// </summary>
    internal class BrowserEditor : EditorWindow
    {
        private WebBrowser _browser;
        private string _tempPath;

        public BrowserEditor(DockPanel panel, Editor editor)
            : base(panel, editor)
        {
            _browser = new WebBrowser();
            _browser.Dock = DockStyle.Fill;
            this.Controls.Add(_browser);
        }

        public override void LoadFromStream(Stream stream)
        {
            if (this.Editor.DocumentPart.IsInternal)
            {
                _tempPath = Path.GetTempFileName();
                // Swaps the last three characters, the "tmp" extension, for "xml" so the browser
                // treats the file as XML. The zero-length file GetTempFileName created keeps the
                // name taken until the editor closes.
                _tempPath = _tempPath.Substring(0, _tempPath.Length - 3) + "xml";

                var document = new System.Xml.XmlDocument();
                // With no resolver, loading never fetches external DTDs or entities.
                document.XmlResolver = null;
                document.Load(stream);
                document.Save(_tempPath);

                _browser.Navigate(_tempPath);
            }
            else
            {
                _browser.Navigate(this.Editor.DocumentPart.Path);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // File.Exists returns false for a null path, so an editor that never wrote a temp file
            // closes normally. The ".tmp" file GetTempFileName made goes with the ".xml" one.
            if (File.Exists(_tempPath))
            {
                File.Delete(_tempPath);
                File.Delete(Path.ChangeExtension(_tempPath, "tmp"));
            }

            base.OnClosed(e);
        }
    }
}
