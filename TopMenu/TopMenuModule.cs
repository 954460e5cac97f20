/*
 * Prism module that registers TopMenuView with TopMenuViewModel for navigation and, once
 * registration is done, fills "MainMenuRegion" with that view when the module initializes.
 */
using Infrastructure.Mvvm;
using Selnovik.TeleshakeAcUsb;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Windows;
using TopMenu.ViewModels;
using TopMenu.Views;

namespace TopMenu
{
    public class TopMenuModule : IModule
    {
        private IRegionManager _regionManager;

        public TopMenuModule(IRegionManager regionManager)
        {
            this._regionManager = regionManager;
        }


        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The target is nameof(TopMenuView) because RegisterForNavigation registers a view
            // under its type name by default.
            _regionManager.RequestNavigate("MainMenuRegion", nameof(TopMenuView));
        }


        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<TopMenuView, TopMenuViewModel>();
        }
    }
}
