/*
 * Creates a DeviceViewModel for a found unit from its HID name and path, handing it the services
 * that this builder receives by injection. Every view model built here gets the same service
 * instances, so all units share one config, execution, script, file, password, message and event
 * service.
 */
using Infrastructure;
using Selnovik.TeleshakeAcUsb;
using Selnovik.TeleshakeAcUsb.Services;
using Main.ViewModels;
using Prism.Events;

namespace Main.Services;

public class DeviceViewModelBuilder : IDeviceViewModelBuilder
{
    private readonly IConfig _config;
    private readonly IExecutionService _executionService;
    private readonly IDeviceStatusService _deviceStatusService;
    private readonly IScriptService _scriptService;
    private readonly IScriptFactory _scriptFactory;
    private readonly IFileService _fileService;
    private readonly IPasswordService _passwordService;
    private readonly ICommandDefinitionService _commandDefinitionService;
    private readonly IMessageTransformationService _messageTransformationService;
    private readonly IEventAggregator _eventAggregator;

    public DeviceViewModelBuilder(IConfig config,
                                  IExecutionService executionService,
                                  IDeviceStatusService deviceStatusService,
                                  IScriptService scriptService,
                                  IScriptFactory scriptFactory,
                                  IFileService fileService,
                                  IPasswordService passwordService,
                                  ICommandDefinitionService commandDefinitionService,
                                  IMessageTransformationService messageTransformationService,
                                  IEventAggregator eventAggregator)
    {
        _config = config;
        _executionService = executionService;
        _deviceStatusService = deviceStatusService;
        _scriptService = scriptService;
        _scriptFactory = scriptFactory;
        _fileService = fileService;
        _passwordService = passwordService;
        _commandDefinitionService = commandDefinitionService;
        _messageTransformationService = messageTransformationService;
        _eventAggregator = eventAggregator;
    }

    /// <summary>
    /// Each call builds a new UsbDevice, so two calls with the same path give two separate view
    /// models. MainViewModel checks paths before calling.
    /// </summary>
    public DeviceViewModel Create(string name, string path)
    {
        // UsbDevice takes the path first and the name second, the reverse order of Create's
        // parameters.
        var device = new UsbDevice(path, name);
        return new DeviceViewModel(device, _config, _deviceStatusService, _executionService, _scriptService, _scriptFactory, _fileService, _passwordService, _commandDefinitionService, _messageTransformationService, _eventAggregator);
    }
}
