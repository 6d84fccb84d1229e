using System;
using System.IO;
using System.Windows;

namespace Peripheral_FX
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// With the "UpdateReady" flag file in the program folder, a downloaded update is waiting:
        /// the updater window applies it and restarts the program. Otherwise the main window opens.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Window window;
            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateReady")))
            {
                window = new Updater.UpdaterWindow();
            }
            else
            {
                // Written in full: inside App, MainWindow names Application.MainWindow.
                window = new Peripheral_FX.MainWindow();
            }

            MainWindow = window;
            window.Show();
        }
    }
}
