/*
 * A modal window owned by the main window; it shows a title, a description and an integer, and
 * returns a true DialogResult when its button is clicked.
 */
using System.Windows;

namespace zennoren.Controls.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для KoefficientPropertyDialog.xaml
    /// </summary>
    public partial class KoefficientPropertyDialog : Window
    {
        public KoefficientPropertyDialog(string title, string description, int value)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;

            Title = title;
            Description = description;
            Value = value;

            // Resetting DataContext to null and back makes bindings re-read Description and Value,
            // which raise no change notifications.
            DataContext = null;
            DataContext = this;
        }

        public string Description { get; set; }

        public int Value { get; set; }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
