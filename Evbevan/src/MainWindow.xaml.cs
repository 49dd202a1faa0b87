using System.Windows;

namespace Evbevan
{
    /// <summary>
    /// The main window: Evbevan's update and one panel per headset.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
