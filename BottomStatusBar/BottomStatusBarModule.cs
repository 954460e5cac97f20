/*
 * Prism module that fills the status-bar region when initialized.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace BottomStatusBar
{
    public partial class BottomStatusBarModule : IModule
    {
        private IRegionManager _regionManager;

        public BottomStatusBarModule(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Region and target view are found by these names at run time, not checked by the
            // compiler.
            _regionManager.RequestNavigate("StatusBarRegion", "BottomStatusBarView");
        }
    }
}
