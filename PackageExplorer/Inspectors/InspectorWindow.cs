namespace PackageExplorer.Inspectors
{
    #region Using Directives

    using System.Windows.Forms;
    using WeifenLuo.WinFormsUI;

    #endregion

    /// <summary>
    /// Tool window of one inspector: a tool strip at the top and the content control below it. The
    /// window shows itself in its panel when the inspector is shown.
    /// </summary>
    internal abstract class InspectorWindow : DockContent
    {
        private DockPanel _panel;

        protected InspectorWindow(DockPanel panel, Core.Inspector inspector)
        {
            _panel = panel;
            this.Text = inspector.Title;

            ToolStrip strip = new ToolStrip();
            this.PopulateToolStrip(strip);

            Control content = this.CreateContentControl();
            content.Dock = DockStyle.Fill;

            // The strip is added last, so it is docked at the top before the content fills the rest.
            this.Controls.Add(content);
            this.Controls.Add(strip);

            inspector.Showed += (sender, e) => this.Show(_panel, this.DefaultDockState);
        }

        protected virtual DockState DefaultDockState
        {
            get
            {
                return DockState.DockLeft;
            }
        }

        protected virtual void PopulateToolStrip(ToolStrip strip)
        {
        }

        protected abstract Control CreateContentControl();
    }
}
