/*
 * Prism module that registers the main view with its view model for navigation and Main's own
 * services, and fills "MainRegion" with the main view when initialized.
 */
using Main.Services;
using Main.ViewModels;
using Main.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Main;

public class MainModule : IModule
{
    private readonly IRegionManager _regionManager;

    public MainModule(IRegionManager regionManager)
    {
        _regionManager = regionManager;
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        _regionManager.RequestNavigate("MainRegion", nameof(MainView));
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterSingleton<IDeviceViewModelBuilder, DeviceViewModelBuilder>();
        containerRegistry.RegisterForNavigation<MainView, MainViewModel>();
    }
}
