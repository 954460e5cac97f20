/*
 * The start: the device services come from the adapter's Context with its container, the
 * application adds what only it needs, loads the three modules and shows the shell.
 */
using System.Windows;
using BottomStatusBar;
using Infrastructure;
using Main;
using Prism.DryIoc;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Selnovik.TeleshakeAcUsb.Adapter;
using Selnovik.TeleshakeAcUsb.Services;
using TopMenu;

namespace Selnovik.TeleshakeAcUsb.Developer.App
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The Context is set up first because its container becomes the container behind
            // everything registered below.
            var context = new Context();
            context.Setup(useFileLogger: true);

            // Wraps the Context's container, so Prism registrations and the device services
            // resolve from the same container.
            var container = new DryIocContainerExtension(context.IoCContainer);
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<IConfig, Config>();
            container.RegisterSingleton<IDeviceStatusService, DeviceStatusService>();

            // The application services are registered before this point because resolving the
            // modules injects them, for example IRegionManager into MainModule.
            var modules = new IModule[] { container.Resolve<TopMenuModule>(), container.Resolve<BottomStatusBarModule>(), container.Resolve<MainModule>() };
            foreach (var module in modules)
            {
                // RegisterTypes runs for every module before any OnInitialized, so a navigation
                // target from one module is already registered.
                module.RegisterTypes(container);
            }

            // The shell is created and shown before OnInitialized, which navigates into the
            // shell's regions.
            MainWindow = new ShellWindow();
            MainWindow.Show();

            foreach (var module in modules)
            {
                module.OnInitialized(container);
            }
        }
    }
}
