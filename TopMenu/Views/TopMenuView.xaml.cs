/*
 * Code-behind for the menu view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace TopMenu.Views
{
    /// <summary>
    /// Interaction logic for TopMenuView.xaml
    /// </summary>
    public partial class TopMenuView : UserControl
    {
        public TopMenuView()
        {
            InitializeComponent();
        }
    }
}
