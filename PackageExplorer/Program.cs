namespace PackageExplorer
{
    using System;
    using System.ComponentModel.Design;
    using System.Windows.Forms;
    using PackageExplorer.Core.Services;

    internal static class Program
    {
        /// <summary>
        /// The services are set before the main window is made, and the window placement that it
        /// stored is saved once it has closed.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ServiceManager.Services[typeof(ISelectionService)] = new SelectionService();
            ServiceManager.Services[typeof(IMessageService)] = new MessageService();
            ServiceManager.Services[typeof(IValidationService)] = new ValidationService();

            Application.Run(new MainForm());
            PackageExplorer.Properties.Settings.Default.Save();
        }
    }
}
