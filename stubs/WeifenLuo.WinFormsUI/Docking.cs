// A stand-in for the docking library that the program was written against, which no registry
// serves. It holds only the members that the program calls, done with plain Windows Forms: each
// docked area and the documents are tab strips, and each content lives in its tab as a form that
// is not top-level.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI
{
	public enum DocumentStyles
	{
		DockingMdi,
		DockingWindow,
		DockingSdi,
		SystemMdi
	}

	public enum DockState
	{
		Document,
		DockLeft,
		DockRight,
		DockTop,
		DockBottom
	}

	[Flags]
	public enum DockAreas
	{
		DockLeft = 0x01,
		DockRight = 0x02,
		DockTop = 0x04,
		DockBottom = 0x08,
		Document = 0x10
	}

	public class DockContent : Form
	{
		private DockAreas _dockableAreas = DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document;

		public DockAreas DockableAreas
		{
			get { return _dockableAreas; }
			set { _dockableAreas = value; }
		}

		public void Show(DockPanel dockPanel)
		{
			Show(dockPanel, DockState.Document);
		}

		/// <summary>
		/// Where the content is shown already, its tab is brought to the front instead.
		/// </summary>
		public void Show(DockPanel dockPanel, DockState dockState)
		{
			dockPanel.Show(this, dockState);
		}

		protected virtual string GetPersistString()
		{
			return GetType().ToString();
		}
	}

	public class DockPanel : Panel
	{
		private readonly Dictionary<DockState, TabControl> _areas = new Dictionary<DockState, TabControl>();
		private readonly Dictionary<DockState, Splitter> _splitters = new Dictionary<DockState, Splitter>();
		private DockContent _activeDocument;

		public event EventHandler ActiveDocumentChanged;

		/// <summary>
		/// The documents fill what the docked areas leave: they are added first, since the control
		/// added last is docked first.
		/// </summary>
		public DockPanel()
		{
			AddArea(DockState.Document, DockStyle.Fill);
			AddArea(DockState.DockLeft, DockStyle.Left);
			AddArea(DockState.DockRight, DockStyle.Right);
			AddArea(DockState.DockTop, DockStyle.Top);
			AddArea(DockState.DockBottom, DockStyle.Bottom);
			_areas[DockState.Document].SelectedIndexChanged += delegate { UpdateActiveDocument(); };
		}

		public DockContent ActiveAutoHideContent { get; set; }

		public DocumentStyles DocumentStyle { get; set; }

		public DockContent ActiveDocument
		{
			get { return _activeDocument; }
		}

		protected virtual void OnActiveDocumentChanged(EventArgs e)
		{
			if (ActiveDocumentChanged != null)
			{
				ActiveDocumentChanged(this, e);
			}
		}

		internal void Show(DockContent content, DockState dockState)
		{
			TabPage page = content.Parent as TabPage;

			if (page == null)
			{
				page = new TabPage(content.Text);
				content.TopLevel = false;
				content.FormBorderStyle = FormBorderStyle.None;
				content.Dock = DockStyle.Fill;
				content.TextChanged += delegate { page.Text = content.Text; };
				// Mono disposes a form closed from within its own FormClosing without raising
				// FormClosed, so the tab goes with the form's disposal.
				content.Disposed += delegate { RemovePage(page); };
				page.Controls.Add(content);
				_areas[dockState].TabPages.Add(page);
				content.Show();
				UpdateArea(dockState);
			}

			((TabControl)page.Parent).SelectedTab = page;
			UpdateActiveDocument();
		}

		private void AddArea(DockState dockState, DockStyle dockStyle)
		{
			TabControl area = new TabControl();
			area.Dock = dockStyle;
			area.Size = new Size(220, 160);
			area.MouseUp += Area_MouseUp;
			_areas[dockState] = area;

			// The area goes after its splitter, so it is docked at the edge and the splitter
			// beside it.
			if (dockStyle != DockStyle.Fill)
			{
				Splitter splitter = new Splitter();
				splitter.Dock = dockStyle;
				_splitters[dockState] = splitter;
				Controls.Add(splitter);
			}

			Controls.Add(area);
			UpdateArea(dockState);
		}

		/// <summary>
		/// A docked area shows only while it holds a content.
		/// </summary>
		private void UpdateArea(DockState dockState)
		{
			if (dockState != DockState.Document)
			{
				_areas[dockState].Visible = _splitters[dockState].Visible = _areas[dockState].TabCount > 0;
			}
		}

		/// <summary>
		/// Nothing is removed while the panel itself is being disposed.
		/// </summary>
		private void RemovePage(TabPage page)
		{
			if (Disposing || IsDisposed)
			{
				return;
			}

			TabControl area = (TabControl)page.Parent;
			area.TabPages.Remove(page);
			page.Dispose();

			foreach (KeyValuePair<DockState, TabControl> pair in _areas)
			{
				UpdateArea(pair.Key);
			}

			UpdateActiveDocument();
		}

		private void UpdateActiveDocument()
		{
			TabPage page = _areas[DockState.Document].SelectedTab;
			DockContent activeDocument = page == null || page.Controls.Count == 0 ? null : (DockContent)page.Controls[0];

			if (_activeDocument != activeDocument)
			{
				_activeDocument = activeDocument;
				OnActiveDocumentChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// A middle click on a tab closes its content, and a right click offers Close.
		/// </summary>
		private void Area_MouseUp(object sender, MouseEventArgs e)
		{
			TabControl area = (TabControl)sender;

			for (int i = 0; i < area.TabCount; i++)
			{
				if (area.GetTabRect(i).Contains(e.Location))
				{
					Form content = (Form)area.TabPages[i].Controls[0];

					if (e.Button == MouseButtons.Middle)
					{
						content.Close();
					}
					else if (e.Button == MouseButtons.Right)
					{
						ContextMenuStrip menu = new ContextMenuStrip();
						menu.Items.Add("Close", null, delegate { content.Close(); });
						menu.Show(area, e.Location);
					}
				}
			}
		}
	}
}
