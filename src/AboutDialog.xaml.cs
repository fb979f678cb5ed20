using System.Windows;
using System.Windows.Input;

namespace AtokPh
{
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            // The dialog binds to the version model, so its fields come from the executable's file
            // resources.
            DataContext = new VersionModel();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Escape closes the dialog as well as the button; the preview event catches the key before
        /// any focused child control can handle it.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
