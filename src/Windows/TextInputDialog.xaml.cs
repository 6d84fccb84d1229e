using System.Windows;

namespace Peripheral_FX.Windows
{
    /// <summary>
    /// Asks for one line of text, such as the name of a new profile or theme.
    /// </summary>
    public partial class TextInputDialog : Window
    {
        public TextInputDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the prompt modally and returns the entered text without surrounding spaces, or ""
        /// when the dialog is cancelled or closed.
        /// </summary>
        public string ShowDialog(string prompt)
        {
            PromptTextBlock.Text = prompt;
            InputTextBox.Text = "";

            if (ShowDialog() == true)
            {
                return InputTextBox.Text.Trim();
            }
            return "";
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
