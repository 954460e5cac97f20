/*
 * The module's registrations: the status-bar view with its view model, under the name that
 * OnInitialized navigates to.
 */
using BottomStatusBar.ViewModels;
using BottomStatusBar.Views;
using Prism.Ioc;

namespace BottomStatusBar
{
    public partial class BottomStatusBarModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<BottomStatusBarView, BottomStatusBarViewModel>(nameof(BottomStatusBarView));
        }
    }
}
