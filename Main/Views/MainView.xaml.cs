/*
 * Builds the main screen's user control, whose only behavior is loading its XAML-declared element
 * tree on construction.
 */
using Main.ViewModels;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using OxyPlot.Annotations;

namespace Main.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        #region Constructors

        public MainView()
        {
            // Loads the XAML layout and connects named elements, which stay null until this call
            // runs.
            this.InitializeComponent();
        }

        #endregion Constructors

    }
}
