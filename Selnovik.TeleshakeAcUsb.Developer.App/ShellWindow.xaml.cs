/*
 * The shell: the menu, main and status-bar regions that the modules fill.
 */
using System.Windows;

namespace Selnovik.TeleshakeAcUsb.Developer.App
{
    public partial class ShellWindow : Window
    {
        public ShellWindow()
        {
            InitializeComponent();
        }
    }
}
