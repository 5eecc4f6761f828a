/*
 * Shows the route failure text passed in by its owner window. One button copies the whole text to
 * the clipboard and another closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanreMex
{
    /// <summary>
    /// Interaction logic for RouteErrorsWindow.xaml
    /// </summary>
    public partial class RouteErrorsWindow : Window
    {
        public RouteErrorsWindow(string routeErrors, Window owner)
        {
            Owner = owner;
            InitializeComponent();
            textBox_errors.Text = routeErrors;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button_copy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(textBox_errors.Text);
        }
    }
}
