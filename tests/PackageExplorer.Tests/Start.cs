using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PackageExplorer.Core.Services;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PackageExplorer.Tests
{
	/// <summary>
	/// Stands in for the message boxes: answers the questions in the order the test gives and
	/// keeps the messages shown.
	/// </summary>
	public class Answers : IMessageService
	{
		public readonly Queue<DialogResult> Replies = new Queue<DialogResult>();
		public readonly List<string> Messages = new List<string>();

		public DialogResult AskQuestion(string question, string caption, MessageBoxButtons buttons)
		{
			return Replies.Dequeue();
		}

		public void ShowMessage(string message, string caption)
		{
			Messages.Add(message);
		}
	}

	/// <summary>
	/// Records each tool strip that is painted, so a test can reach a context menu once shown.
	/// </summary>
	public class MenuSpy : ToolStripProfessionalRenderer
	{
		public readonly List<ToolStrip> Painted = new List<ToolStrip>();

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			Painted.Add(e.ToolStrip);
			base.OnRenderToolStripBackground(e);
		}
	}

	internal static class Start
	{
		/// <summary>
		/// One start of the program, in an application domain of its own so that the core's
		/// singletons and the window's handlers begin anew: the services are set and the main
		/// window is shown as Program.Main does, with Answers for the message service, and the
		/// test runs on the window's thread.
		/// </summary>
		public static void Run(Action<MainForm, Answers> test)
		{
			AppDomain domain = AppDomain.CreateDomain("start", null, AppDomain.CurrentDomain.SetupInformation);
			domain.SetData("test", test);
			try
			{
				domain.DoCallBack(RunInDomain);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		private static void RunInDomain()
		{
			Answers answers = new Answers();
			ServiceManager.Services[typeof(ISelectionService)] = new SelectionService();
			ServiceManager.Services[typeof(IMessageService)] = answers;
			ServiceManager.Services[typeof(IValidationService)] = new ValidationService();

			MainForm form = new MainForm();
			try
			{
				form.Show();
				Application.DoEvents();
				((Action<MainForm, Answers>)AppDomain.CurrentDomain.GetData("test"))(form, answers);
			}
			catch (Exception e)
			{
				// xunit's own exceptions can't leave the domain.
				throw new Exception(e.ToString());
			}
			finally
			{
				form.Dispose();
			}
		}

		/// <summary>
		/// Makes a package in a folder of its own: document.xml and styles.xml reached from the
		/// package, and from document.xml styles.xml again, an image, a hyperlink, a binary part
		/// and a part that is missing.
		/// </summary>
		public static string MakePackage(string fileName, string styles = "<styles/>")
		{
			string path = Path.Combine(Path.GetTempPath(), "PackageExplorer.Tests", Guid.NewGuid().ToString("N"), fileName);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			MemoryStream image = new MemoryStream();
			new Bitmap(2, 2).Save(image, ImageFormat.Png);

			using (Package package = Package.Open(path, FileMode.Create))
			{
				PackagePart document = AddPart(package, "/word/document.xml", "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml", Encoding.UTF8.GetBytes("<document/>"));
				PackagePart stylesPart = AddPart(package, "/word/styles.xml", "application/xml", Encoding.UTF8.GetBytes(styles));
				AddPart(package, "/word/media/image1.png", "image/png", image.ToArray());
				AddPart(package, "/word/data.bin", "application/octet-stream", new byte[] { 0, 1, 2 });

				// Mono's Package reads a relationship part before it first writes it, so each
				// starts as an empty list.
				foreach (string relationships in new[] { "/_rels/.rels", "/word/_rels/document.xml.rels" })
				{
					AddPart(package, relationships, "application/vnd.openxmlformats-package.relationships+xml", Encoding.UTF8.GetBytes("<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"/>"));
				}

				package.CreateRelationship(document.Uri, TargetMode.Internal, "urn:document", "rId1");
				package.CreateRelationship(stylesPart.Uri, TargetMode.Internal, "urn:styles", "rId2");
				document.CreateRelationship(new Uri("styles.xml", UriKind.Relative), TargetMode.Internal, "urn:styles", "rId1");
				document.CreateRelationship(new Uri("media/image1.png", UriKind.Relative), TargetMode.Internal, "urn:image", "rId2");
				document.CreateRelationship(new Uri("http://example.com/"), TargetMode.External, "urn:link", "rId3");
				document.CreateRelationship(new Uri("data.bin", UriKind.Relative), TargetMode.Internal, "urn:data", "rId4");
				document.CreateRelationship(new Uri("missing.xml", UriKind.Relative), TargetMode.Internal, "urn:missing", "rId5");
			}

			return path;
		}

		/// <summary>
		/// Reads a part of a package on disk, or null where it has none.
		/// </summary>
		public static byte[] ReadPart(string path, string partName)
		{
			using (Package package = Package.Open(path, FileMode.Open, FileAccess.Read))
			{
				Uri uri = new Uri(partName, UriKind.Relative);
				if (!package.PartExists(uri))
				{
					return null;
				}

				MemoryStream content = new MemoryStream();
				package.GetPart(uri).GetStream().CopyTo(content);
				return content.ToArray();
			}
		}

		public static string Title(string path)
		{
			using (Package package = Package.Open(path, FileMode.Open, FileAccess.Read))
			{
				return package.PackageProperties.Title;
			}
		}

		public static T Find<T>(Control parent) where T : Control
		{
			foreach (Control child in parent.Controls)
			{
				T found = child as T ?? Find<T>(child);
				if (found != null)
				{
					return found;
				}
			}

			return null;
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>
		/// Calls one of the owner's private event handlers.
		/// </summary>
		public static void Handle(object owner, string handler, object sender, EventArgs e)
		{
			owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { sender, e });
		}

		/// <summary>
		/// Gives the next modal dialog to the answer once it shows.
		/// </summary>
		public static void AnswerDialog(Action<Form> answer)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Modal);
				if (dialog != null)
				{
					timer.Dispose();
					answer(dialog);
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Types the names into Mono's file dialog and accepts it; gives back the file type that it
		/// showed.
		/// </summary>
		public static string[] AnswerFileDialog(string fileNames)
		{
			// Mono's dialog falls back to the desktop folder where the folder it remembers is gone,
			// and will not accept while that is missing too.
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
			string[] fileType = new string[1];
			AnswerDialog(dialog =>
			{
				ComboBox[] boxes = dialog.Controls.OfType<ComboBox>().ToArray();
				boxes.First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = fileNames;
				fileType[0] = boxes.First(box => box.DropDownStyle == ComboBoxStyle.DropDownList).Text;
				((IButtonControl)dialog.AcceptButton).PerformClick();
			});
			return fileType;
		}

		private static PackagePart AddPart(Package package, string name, string contentType, byte[] content)
		{
			PackagePart part = package.CreatePart(new Uri(name, UriKind.Relative), contentType);
			using (Stream stream = part.GetStream())
			{
				stream.Write(content, 0, content.Length);
			}

			return part;
		}
	}
}
