/*
 * Shows questions and messages in Windows Forms message boxes; questions carry the question icon
 * and return the button pressed.
 */
using System.Windows.Forms;

namespace PackageExplorer.Core.Services
{
	public class MessageService : IMessageService
	{
		public DialogResult AskQuestion(string question, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(question, caption, buttons, MessageBoxIcon.Question);
		}

		public void ShowMessage(string message, string caption)
		{
			MessageBox.Show(message, caption);
		}
	}
}
