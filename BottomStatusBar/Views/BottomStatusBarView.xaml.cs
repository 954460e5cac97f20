/*
 * Code-behind for the status-bar view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace BottomStatusBar.Views
{
    public partial class BottomStatusBarView : UserControl
    {
        public BottomStatusBarView()
        {
            InitializeComponent();
        }
    }
}
