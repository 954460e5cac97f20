/*
 * Contract that turns a device's name and path into its view model.
 */
using Main.ViewModels;

namespace Main.Services;

public interface IDeviceViewModelBuilder
{
    DeviceViewModel Create(string name, string path);
}
