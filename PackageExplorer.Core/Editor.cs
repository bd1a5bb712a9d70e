using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using PackageExplorer.Core.Services;

namespace PackageExplorer.Core
{
	/// <summary>
	/// One part open in one kind of editor. The window that shows it is attached as its
	/// IEditingControl.
	/// </summary>
	public class Editor : SelectableItemBase
	{
		#region Showed/Closed

		public event EventHandler<EventArgs> Showed;
		public event EventHandler<EventArgs> Closed;

		protected virtual void OnShowed(EventArgs e)
		{
			if (Showed != null)
			{
				Showed(this, e);
			}
		}

		protected virtual void OnClosed(EventArgs e)
		{
			if (Closed != null)
			{
				Closed(this, e);
			}
		}

		#endregion

		private readonly DocumentPart _documentPart;
		private readonly Guid _editorID;
		private IEditingControl _editingControl;
		private bool _isDirty;

		internal Editor(object owner, Guid editorID, DocumentPart documentPart)
			: base(Guid.NewGuid(), owner)
		{
			_editorID = editorID;
			_documentPart = documentPart;
		}

		public DocumentPart DocumentPart
		{
			get { return _documentPart; }
		}

		public Guid EditorID
		{
			get { return _editorID; }
		}

		public string Title
		{
			get { return _documentPart.Title; }
		}

		public bool IsDirty
		{
			get { return _isDirty; }
		}

		/// <summary>
		/// The control is loaded from the part, and each change of its content marks the editor
		/// dirty.
		/// </summary>
		public void Attach(IEditingControl editingControl)
		{
			_editingControl = editingControl;
			_editingControl.LoadFromStream(_documentPart.OpenReadStream());
			_editingControl.ContentChanged += delegate { SetDirty(true); };
		}

		public void Show()
		{
			OnShowed(EventArgs.Empty);
		}

		public bool Save()
		{
			Stream stream = _editingControl.GetDataStream();
			if (stream != null)
			{
				using (stream)
				{
					((InternalDocumentPart)_documentPart).Write(stream);
				}
			}

			SetDirty(false);
			return true;
		}

		/// <summary>
		/// As Document.Close: a dirty editor asks first. Cancel keeps it open, Yes saves and No
		/// drops the edits.
		/// </summary>
		public bool Close()
		{
			if (_isDirty)
			{
				IMessageService messageService = (IMessageService)ServiceManager.Services[typeof(IMessageService)];
				DialogResult answer = messageService.AskQuestion("Save " + Title + "?", System.Windows.Forms.Application.ProductName, MessageBoxButtons.YesNoCancel);

				if (answer == DialogResult.Cancel)
				{
					return false;
				}

				if (answer == DialogResult.Yes)
				{
					Save();
				}
			}

			OnClosed(EventArgs.Empty);
			return true;
		}

		private void SetDirty(bool isDirty)
		{
			if (_isDirty != isDirty)
			{
				_isDirty = isDirty;
				OnPropertyChanged(new PropertyChangedEventArgs("IsDirty"));
			}
		}
	}
}
