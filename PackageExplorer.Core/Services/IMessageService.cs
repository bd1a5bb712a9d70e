/*
 * Asks the user questions and shows messages; callers find it through ServiceManager.
 */
using System.Windows.Forms;

namespace PackageExplorer.Core.Services
{
	public interface IMessageService
	{
		DialogResult AskQuestion(string question, string caption, MessageBoxButtons buttons);
		void ShowMessage(string message, string caption);
	}
}
