using System.Windows;

namespace Peripheral_FX.Windows
{
    /// <summary>
    /// Tells the user that an update exists and asks whether to download it.
    /// </summary>
    public partial class UpdateMessageDialog : Window
    {
        public UpdateMessageDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows both versions modally. Returns true for OK, false for Cancel or a closed window.
        /// </summary>
        public bool? ShowDialog(string current, string latest)
        {
            CurrentVersionTextBlock.Text = current;
            LatestVersionTextBlock.Text = latest;

            return ShowDialog() == true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
