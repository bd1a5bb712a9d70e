/*
 * Loads a packaging file fully into memory, opens it as a System.IO.Packaging Package over a
 * MemoryStream, and exposes its relationship tree and core properties for editing. Edits to the
 * part collection or to the properties go through MarkDirty, which sets the dirty flag and raises
 * IsDirty and item-changed notifications. Save and SaveAs first save this document's dirty
 * editors, raise a cancellable Saving event, then flush the package and write the whole in-memory
 * stream to disk. Close may ask whether to save and raises a cancellable Closing and then Closed.
 * After Dispose, InnerPackage and Properties throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Windows.Forms;
using PackageExplorer.Core.Services;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Path = System.IO.Path;

namespace PackageExplorer.Core
{
	/// <summary>
	/// Each instance gets a fresh Guid as its identity, passed to the base class along with its
	/// owner.
	/// </summary>
	public class Document : SelectableItemBase, IDisposable, IValidatable, IPartStorage
	{
		#region Saving/Saved

		/// <summary>
		/// A handler that sets Cancel stops the write; Save and SaveAs then return false and the
		/// document stays dirty.
		/// </summary>
		public event EventHandler<CancelEventArgs> Saving;
		public event EventHandler<EventArgs> Saved;

		/// <summary>
		/// Raised only from SaveInternal after a successful write, so listeners already see IsDirty
		/// as false.
		/// </summary>
		protected virtual void OnSaved(EventArgs e)
		{
			if (Saved != null)
			{
				Saved(this, e);
			}
		}

		protected virtual void OnSaving(CancelEventArgs e)
		{
			if (Saving != null)
			{
				Saving(this, e);
			}
		}

		#endregion

		#region Closing/Closed

		/// <summary>
		/// Closing is cancellable; Closed follows only when no handler cancels.
		/// </summary>
		public event EventHandler<CancelEventArgs> Closing;
		public event EventHandler<EventArgs> Closed;

		protected virtual void OnClosing(CancelEventArgs e)
		{
			if (Closing != null)
			{
				Closing(this, e);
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
		
		/// <summary>
		/// Keyed by part URI; GetPart returns null for any URI not in this dictionary.
		/// </summary>
		private Dictionary<Uri, InternalDocumentPart> _partStorage;
		/// <summary>
		/// Holds the entire file; the package reads and writes this copy, and the disk file is
		/// touched again only when SavePackage copies the buffer out.
		/// </summary>
		private MemoryStream _packageStream;
		private Package _package;
		private DublinCoreProperties _properties;
		private DocumentPartCollection _documentParts;

		/// <summary>
		/// The file's write time at load and after each successful save.
		/// </summary>
		private DateTime _lastWriteTime;
		private string _path;
		private bool _disposed;
		private bool _isDirty;

		#region Path, Filename

		public string Path
		{
			get { return _path; }
		}

		public string Filename
		{
			// For example "C:\Docs\report.docx" gives "report.docx", which the close prompt shows.
			get { return System.IO.Path.GetFileName(_path); }
		}

		#endregion

		#region Properties

		/// <summary>
		/// Built once on first access and subscribed so that any property change marks the document
		/// dirty; it throws once the document is disposed.
		/// </summary>
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public DublinCoreProperties Properties
		{
			get
			{
				AssertDisposed();

				if (_properties == null)
				{
					_properties = new DublinCoreProperties(InnerPackage.PackageProperties);
					_properties.PropertyChanged += Properties_PropertyChanged;
				}

				return _properties;
			}
		}

		#endregion

		#region IsDirty

		[Browsable(false)]
		public bool IsDirty
		{
			get { return _isDirty; }
		}

		#endregion

		#region LastWriteTime

		public DateTime LastWriteTime
		{
			get { return _lastWriteTime; }
		}

		#endregion

		#region DocumentParts

		[Browsable(false)]
		public DocumentPartCollection DocumentParts
		{
			get
			{
				if (_documentParts == null)
				{
					// Built from the package on first access; the handlers below mark the document
					// dirty when a part changes or is removed, and the !_isDirty guard avoids
					// repeated notifications once already dirty.
					_documentParts = DocumentPartFactory.CreateDocumentParts(this, this, InnerPackage);
					_documentParts.ItemChanged += delegate
													{
														if (!_isDirty)
														{
															MarkDirty();
														}
													};
					_documentParts.ItemRemoved += delegate(object sender, ItemEventArgs<DocumentPart> e)
													{
														if (!_isDirty)
														{
															MarkDirty();
														}
													};
				}

				return _documentParts;
			}
		}

		#endregion

		#region InnerPackage

		/// <summary>
		/// Dispose sets _package to null, so this check makes callers get ObjectDisposedException
		/// instead of a null package.
		/// </summary>
		private Package InnerPackage
		{
			get
			{
				AssertDisposed();
				return _package;
			}
		}

		#endregion

		/// <summary>
		/// The whole file is copied into memory and the package is opened read-write over that
		/// copy, so edits never reach the disk until a save.
		/// </summary>
		internal Document(object owner, string path)
			: base(Guid.NewGuid(), owner)
		{
			_partStorage = new Dictionary<Uri, InternalDocumentPart>();
			_packageStream = new MemoryStream();
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
			_packageStream.Write(File.ReadAllBytes(path), 0, (int)fileInfo.Length);
			_lastWriteTime = fileInfo.LastWriteTime;
			_package = Package.Open(_packageStream, FileMode.Open, FileAccess.ReadWrite);
			_path = path;
		}

		/// <summary>
		/// The finalizer passes false, so only the disposed flag is set; the package is flushed and
		/// closed only by an explicit Dispose.
		/// </summary>
		~Document()
		{
			Dispose(false);
		}

		public void Validate()
		{
			// Validation is delegated to whatever IValidationService is registered in the service
			// manager.
			IValidationService validationService = (IValidationService)ServiceManager.Services[typeof(IValidationService)];
			validationService.Validate(this);
		}

		#region Save, SaveAs

		/// <summary>
		/// Returns true only when there was something to save and it was written. Returns false
		/// when an editor refuses to save, the save is cancelled or the write fails.
		/// </summary>
		public bool Save()
		{
			//we have to save all open editors before we can check if this document is dirty.
			if (SaveOpenEditors())
			{
				bool retVal = false;

				// A clean document returns false without raising Saving, so callers cannot tell
				// "nothing to save" from a failed save.
				if (IsDirty)
				{
					CancelEventArgs cancelArgs = new CancelEventArgs();
					OnSaving(cancelArgs);

					if (!cancelArgs.Cancel)
					{
						retVal = SaveInternal(_path);
						// Item-changed is raised whether or not the write succeeded, so views
						// refresh either way.
						OnItemChanged(new ItemEventArgs<ItemBase>(this));
					}
				}

				return retVal;
			}

			return false;
		}

		public bool SaveAs(string path)
		{
			//we have to save all open editors before we can check if this document is dirty.
			if (!SaveOpenEditors())
			{
				return false;
			}

			bool retVal = false;

			// Full paths are compared case-insensitively, so a relative path that resolves to the
			// current file is treated as a plain Save.
			if (ArePathsEqual(path, _path))
			{
				// Save runs SaveOpenEditors again, which finds the editors already clean.
				retVal = Save();
			}
			else
			{
				// Saving to a different path writes even when the document is not dirty.
				CancelEventArgs cancelArgs = new CancelEventArgs();
				OnSaving(cancelArgs);

				if (!cancelArgs.Cancel && SaveInternal(path))
				{
					// The path changes only after a successful write, and Title and Path listeners
					// are notified because Filename derives from it.
					retVal = true;
					_path = path;
					OnPropertyChanged(new PropertyChangedEventArgs("Title"));
					OnPropertyChanged(new PropertyChangedEventArgs("Path"));
					OnItemChanged(new ItemEventArgs<ItemBase>(this));
				}
			}

			return retVal;
		}

		#endregion

		/// <summary>
		/// A null parentPart means the child hangs off the package root. The relationship is
		/// deleted and the part dropped from its collection before the reachability check, so the
		/// removed link no longer counts; the part itself is deleted only when nothing else reaches
		/// it.
		/// </summary>
		internal void RemoveChildPart(InternalDocumentPart parentPart, DocumentPart childPart)
		{
			if (parentPart == null)
			{
				InnerPackage.DeleteRelationship(childPart.RelationshipID);
				DocumentParts.Remove(childPart);
			}
			else
			{
				parentPart.InnerPackagePart.DeleteRelationship(childPart.RelationshipID);
				parentPart.DocumentParts.Remove(childPart);
			}

			// Only internal parts live in the package; an external target has nothing to delete.
			if (childPart.IsInternal && !IsReachable((InternalDocumentPart)childPart))
			{
				InnerPackage.DeletePart(new Uri(childPart.Path, UriKind.Relative));
			}

			MarkDirty();
		}

		/// <summary>
		/// Only root-level parts are removed here; a part not in DocumentParts is ignored.
		/// </summary>
		public void RemoveChildPart(DocumentPart referredPart)
		{
			if (DocumentParts.Contains(referredPart))
			{
				RemoveChildPart(null, referredPart);
			}
		}

		#region Close

		/// <summary>
		/// When dirty, the user is asked: Cancel aborts and returns false, Yes closes after saving,
		/// and No closes and discards changes.
		/// </summary>
		public bool Close()
		{
			if (SaveOpenEditors())
			{
				bool retVal = false;

				if (IsDirty)
				{
					IMessageService messageService = (IMessageService)ServiceManager.Services[typeof(IMessageService)];
					DialogResult answer = messageService.AskQuestion("Save " + Filename + "?", System.Windows.Forms.Application.ProductName, MessageBoxButtons.YesNoCancel);

					if (answer == DialogResult.Cancel)
					{
						return false;
					}

					retVal = (answer == DialogResult.Yes);
				}

				return Close(retVal);
			}

			return false;
		}

		public bool Close(bool saveChanges)
		{
			// A failed or cancelled save aborts the close before Closing is raised.
			if (saveChanges && !Save())
			{
				return false;
			}

			bool retVal = false;
			CancelEventArgs cancelArgs = new CancelEventArgs();
			OnClosing(cancelArgs);

			if (!cancelArgs.Cancel)
			{
				retVal = true;
				// Closed is raised but the package stays open; releasing it goes through
				// IDisposable.
				OnClosed(EventArgs.Empty);
				OnItemChanged(new ItemEventArgs<ItemBase>(this));
			}

			return retVal;
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Explicit implementation, so callers must cast to IDisposable; finalization is suppressed
		/// because Dispose(true) has already closed the package.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IPartStorage

		bool IPartStorage.HasPart(Uri partUri)
		{
			return false;
		}

		/// <summary>
		/// Returns null instead of throwing for an unknown URI.
		/// </summary>
		InternalDocumentPart IPartStorage.GetPart(Uri partUri)
		{
			if (!_partStorage.ContainsKey(partUri))
			{
				return null;
			}

			return _partStorage[partUri];
		}

		void IPartStorage.AddPart(InternalDocumentPart part)
		{
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Flush only pushes pending changes into the memory stream, not to disk; _disposed is set
		/// in both paths so later calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					_package.Flush();
					_package.Close();
					_package = null;
				}

				_disposed = true;
			}
		}

		/// <summary>
		/// Depth-first search from every root part, sharing one visited list so each part path is
		/// expanded once and relationship cycles end.
		/// </summary>
		private bool IsReachable(InternalDocumentPart childPart)
		{
			List<string> searchedItems = new List<string>();
			foreach (DocumentPart part in DocumentParts)
			{
				if (part.IsInternal && FindReachableChild((InternalDocumentPart)part, childPart, searchedItems))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A match needs the same Path but a different SourcePath, meaning another source still
		/// targets the part; for example an image linked from both a document part and a header
		/// part stays after the document's link is removed.
		/// </summary>
		private bool FindReachableChild(DocumentPart part, InternalDocumentPart searchPart, List<string> searchedItems)
		{
			if (part.IsInternal && !searchedItems.Contains(part.Path))
			{
				if (part.Path == searchPart.Path && part.SourcePath != searchPart.SourcePath)
				{
					return true;
				}

				searchedItems.Add(part.Path);
				foreach (DocumentPart child in part.DocumentParts)
				{
					if (FindReachableChild(child, searchPart, searchedItems))
					{
						return true;
					}
				}
			}

			return false;
		}

		private void AssertDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException("Document");
			}
		}

		private void Properties_PropertyChanged(object sender, EventArgs e)
		{
			MarkDirty();
		}

		/// <summary>
		/// Notifications are raised on every call, even when already dirty.
		/// </summary>
		private void MarkDirty()
		{
			_isDirty = true;
			OnPropertyChanged(new PropertyChangedEventArgs("IsDirty"));
			OnItemChanged(new ItemEventArgs<ItemBase>(this));
		}

		private bool ArePathsEqual(string first, string second)
		{
			// GetFullPath resolves relative paths against the current directory; "C:\Docs\A.docx"
			// and "c:\docs\a.DOCX" then compare equal.
			first = System.IO.Path.GetFullPath(first);
			second = System.IO.Path.GetFullPath(second);

			return String.Equals(first, second, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Only a successful write clears the dirty flag and raises Saved; on failure the document
		/// stays dirty so the user can retry.
		/// </summary>
		private bool SaveInternal(string path)
		{
			bool retVal = false;

			// Save and SaveAs raise Saving before they come here.
			if (SavePackage(path))
			{
				_isDirty = false;
				retVal = true;
				OnPropertyChanged(new PropertyChangedEventArgs("IsDirty"));
				OnSaved(EventArgs.Empty);
			}
			return retVal;
		}

		/// <summary>
		/// Stops at the first editor of this document that fails to save; editors already saved
		/// stay saved, and editors of other documents are skipped.
		/// </summary>
		private bool SaveOpenEditors()
		{
			foreach (Editor editor in Application.Instance.Editors)
			{
				if (ReferenceEquals(editor.DocumentPart.Document, this) && editor.IsDirty && !editor.Save())
				{
					return false;
				}
			}

			return true;
		}

		private bool SavePackage(string path)
		{
			bool retVal = false;

			try
			{
				// Flush pushes the package's changes into _packageStream before the whole buffer
				// replaces the file on disk.
				_package.Flush();
				File.WriteAllBytes(path, _packageStream.ToArray());
				retVal = true;
				FileInfo info = new FileInfo(path);
				_lastWriteTime = info.LastWriteTime;
			}
			catch (Exception e)
			{
				IMessageService messageService = (IMessageService)ServiceManager.Services[typeof(IMessageService)];
				string message = null;

				// Read-only, IO and permission failures are shown to the user and the method
				// returns false; any other exception type is rethrown.
				if (e is UnauthorizedAccessException)
				{
					message = "The file is marked as read-only.";
				}
				else if (e is IOException)
				{
					message = "An IO error occured while writing the file.";
				}
				else if (e is System.Security.SecurityException)
				{
					message = "You have unsufficient permissions to write to that file.";
				}
				else
				{
					throw;
				}

				messageService.ShowMessage(message, System.Windows.Forms.Application.ProductName);
			}

			return retVal;
		}

		#endregion

		#region DublinCoreProperties

		/// <summary>
		/// Wraps the package's core properties; each setter writes only when the value differs and
		/// then raises PropertyChanged, which the owning Document turns into MarkDirty.
		/// </summary>
		public class DublinCoreProperties
		{
			private PackageProperties _packageProperties;

			public string Category
			{
				get { return _packageProperties.Category; }
				set
				{
					if (_packageProperties.Category != value)
					{
						_packageProperties.Category = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string ContentStatus
			{
				get { return _packageProperties.ContentStatus; }
				set
				{
					if (_packageProperties.ContentStatus != value)
					{
						_packageProperties.ContentStatus = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string ContentType
			{
				get { return _packageProperties.ContentType; }
				set
				{
					if (_packageProperties.ContentType != value)
					{
						_packageProperties.ContentType = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			/// <summary>
			/// Nullable comparison treats null and null as equal, so clearing an already empty date
			/// raises nothing.
			/// </summary>
			public DateTime? Created
			{
				get { return _packageProperties.Created; }
				set
				{
					if (_packageProperties.Created != value)
					{
						_packageProperties.Created = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string Creator
			{
				get { return _packageProperties.Creator; }
				set
				{
					if (_packageProperties.Creator != value)
					{
						_packageProperties.Creator = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string Description
			{
				get { return _packageProperties.Description; }
				set
				{
					if (_packageProperties.Description != value)
					{
						_packageProperties.Description = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string Identifier
			{
				get { return _packageProperties.Identifier; }
				set
				{
					if (_packageProperties.Identifier != value)
					{
						_packageProperties.Identifier = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string Keywords
			{
				get { return _packageProperties.Keywords; }
				set
				{
					if (_packageProperties.Keywords != value)
					{
						_packageProperties.Keywords = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string Language
			{
				get { return _packageProperties.Language; }
				set
				{
					if (_packageProperties.Language != value)
					{
						_packageProperties.Language = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string LastModifiedBy
			{
				get { return _packageProperties.LastModifiedBy; }
				set
				{
					if (_packageProperties.LastModifiedBy != value)
					{
						_packageProperties.LastModifiedBy = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public DateTime? LastPrinted
			{
				get { return _packageProperties.LastPrinted; }
				set
				{
					if (_packageProperties.LastPrinted != value)
					{
						_packageProperties.LastPrinted = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public DateTime? Modified
			{
				get { return _packageProperties.Modified; }
				set
				{
					if (_packageProperties.Modified != value)
					{
						_packageProperties.Modified = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string Revision
			{
				get { return _packageProperties.Revision; }
				set
				{
					if (_packageProperties.Revision != value)
					{
						_packageProperties.Revision = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string Subject
			{
				get { return _packageProperties.Subject; }
				set
				{
					if (_packageProperties.Subject != value)
					{
						_packageProperties.Subject = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string Title
			{
				get { return _packageProperties.Title; }
				set
				{
					if (_packageProperties.Title != value)
					{
						_packageProperties.Title = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			public string Version
			{
				get { return _packageProperties.Version; }
				set
				{
					if (_packageProperties.Version != value)
					{
						_packageProperties.Version = value;
						OnPropertyChanged(EventArgs.Empty);
					}
				}
			}

			internal DublinCoreProperties(PackageProperties packageProperties)
			{
				_packageProperties = packageProperties;
			}

			/// <summary>
			/// An empty string keeps the expandable row in a property grid free of the type name.
			/// </summary>
			public override string ToString()
			{
				return String.Empty;
			}

			#region PropertyChanged

			/// <summary>
			/// Carries no property name; subscribers learn only that some property changed.
			/// </summary>
			public event EventHandler<EventArgs> PropertyChanged;

			protected virtual void OnPropertyChanged(EventArgs e)
			{
				if (PropertyChanged != null)
				{
					PropertyChanged(this, e);
				}
			}

			#endregion
		}

		#endregion
	}
}
