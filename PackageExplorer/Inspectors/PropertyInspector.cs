/*
 * Shows the properties of whatever the shared ISelectionService holds, in a PropertyGrid docked on
 * the right by default. The handler is attached when the control is created and detached when the
 * window closes. Each selection change replaces the grid's SelectedObjects with a fresh copy of
 * the selected components.
 */
namespace PackageExplorer.Inspectors
{
    #region Using Directives

    using System;
    using System.ComponentModel.Design;
    using PackageExplorer.Core;
    using WeifenLuo.WinFormsUI;

    #endregion

    internal class PropertyInspector : InspectorWindow
    {
        private System.Windows.Forms.PropertyGrid _properties;

        public PropertyInspector(DockPanel panel, Core.Inspector inspector)
            : base(panel, inspector)
        {
        }

        protected override DockState DefaultDockState
        {
            get
            {
                return DockState.DockRight;
            }
        }

        protected override System.Windows.Forms.Control CreateContentControl()
        {
            _properties = new System.Windows.Forms.PropertyGrid();

            return _properties;
        }

        /// <summary>
        /// A missing selection service leaves the grid empty rather than failing, and OnClosed
        /// makes the matching null check when it removes the handler.
        /// </summary>
        protected override void OnCreateControl()
        {
            ISelectionService selectionService = (ISelectionService)Core.Services.ServiceManager.Services[typeof(ISelectionService)];
            if (selectionService != null)
            {
                selectionService.SelectionChanged += SelectionService_SelectionChanged;
            }

            base.OnCreateControl();
        }

        protected override void OnClosed(EventArgs e)
        {
            ISelectionService selectionService = (ISelectionService)Core.Services.ServiceManager.Services[typeof(ISelectionService)];
            if (selectionService != null)
            {
                selectionService.SelectionChanged -= SelectionService_SelectionChanged;
            }

            base.OnClosed(e);
        }

        private void SelectionService_SelectionChanged(object sender, EventArgs e)
        {
            ISelectionService selectionService = (ISelectionService)Core.Services.ServiceManager.Services[typeof(ISelectionService)];

            if (selectionService != null)
            {
                // The array is sized from SelectionCount and filled by CopyTo, so an empty
                // selection gives an empty grid. DocumentInspector publishes a single part or
                // document here.
                object[] selectedObjects = new object[selectionService.SelectionCount];
                selectionService.GetSelectedComponents().CopyTo(selectedObjects, 0);

                _properties.SelectedObjects = selectedObjects;
            }
        }
    }
}
