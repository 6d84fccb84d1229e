using System.Windows;

namespace Peripheral_FX
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The right button opens the tray menu (STContextMenu) at the pointer; a left double click
        /// is handled where the icon is made.
        /// </summary>
        private void SystemTrayIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                SystemTrayContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// With Minimize to tray on, a minimised window (the title-bar button, Start minimised,
        /// Close to tray) is hidden; the tray's Show and double click bring it back.
        /// </summary>
        private void Window_StateChanged(object sender, System.EventArgs e)
        {
            if (Engine.Properties.Settings.MinimizeToTray && WindowState == WindowState.Minimized)
                Hide();
        }

        private void STShowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Exit really closes: SystemTrayClosing keeps Window_Closing from sending the window to
        /// the tray.
        /// </summary>
        private void STExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SystemTrayClosing = true;
            Close();
        }
    }
}
