/*
 * Wires the adapter's services into a DryIoc container, exposes the resolved ones, and sends
 * commands to a HID device with a fixed timeout. Setup must run before any other member, since
 * every exposed property and command reads fields that Setup fills. Setup picks a file or no-op
 * logger, registers the services, resolves them, runs one device search and routes the services'
 * messages to the logger. Commands go either as a ready request or as a command name plus
 * parameters that the command factory turns into a request. Both are sent by device path through
 * the device manager, and the raw result is wrapped in a Response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DryIoc;
using Selnovik.HidApi;
using Selnovik.HidApi.Services;
using Selnovik.HidApi.Services.Search;
using Selnovik.HidDevice.Shared;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb.CommandSet;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.CompositeCommands;
using Selnovik.TeleshakeAcUsb.Services;
using log4net;
using log4net.Config;
using Moq;

namespace Selnovik.TeleshakeAcUsb.Adapter
{
  public class Context
  {
    /// <summary>
    /// Set in ConfigureServices. It is either a log4net logger or a Moq mock whose calls do
    /// nothing, so logging is dropped when file logging is off.
    /// </summary>
    private ILog _logger;
    private IHidDeviceManager _hidDeviceManager;
    private IHidCommandFactory _hidCommandFactory;
    private ICommandDefinitionService _commandDefinitionService;
    private IMessageTransformationService _messageTransformationService;
    private IFileService _fileService;

    public Container IoCContainer { get; private set; }

    /// <summary>
    /// Shows the list filled by the one search run during Setup. Before Setup the manager is null
    /// and this throws NullReferenceException.
    /// </summary>
    public IList<IUsbDevice> Devices => _hidDeviceManager.Devices;
    public string WorkingDirectory => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    public IDictionary<string, CommandDefinition> CommandMap => _commandDefinitionService.CommandDefinitions;

    public bool IsFileLoggerActive { get; private set; }

    public IHidCommandFactory CommandFactory => _hidCommandFactory;

    public IMessageTransformationService MessageTransformationService => _messageTransformationService;

    public IFileService FileService => _fileService;
    public IHidDeviceManager HidDeviceManager => _hidDeviceManager;

    public void Setup(bool useFileLogger = false)
    {

      // Stored first because ConfigureServices reads this flag to choose the logger.
      IsFileLoggerActive = useFileLogger;

      IoCContainer = new Container();
      ConfigureServices(IoCContainer);
      // Must follow ConfigureServices, which registers the services resolved here and assigns the
      // logger used by the event handlers.
      InitializeServices();
    }

    public async Task<IResponse> ExecuteCommandAsync(IUsbDevice device, IRequest request)
    {
      var tokenSource = new CancellationTokenSource();

      // Each call gets its own source, so the timeout counts from this call.
      tokenSource.CancelAfter(TeleshakeAcUsbConstants.REQUEST_RESPONSE_TIMEOUT_IN_MILLISECONDS);

      return new Response(await _hidDeviceManager.ResponseByRequest(device.Path, request, tokenSource.Token));
    }


    public async Task<IResponse> ExecuteCommandAsync(IUsbDevice device, string command, string parameters)
    {
      // Turns the command name and parameter string into a request through the singleton command
      // factory.
      var request = _hidCommandFactory.GetRequest(command, parameters);
      var tokenSource = new CancellationTokenSource();
      tokenSource.CancelAfter(TeleshakeAcUsbConstants.REQUEST_RESPONSE_TIMEOUT_IN_MILLISECONDS);

      return new Response(await _hidDeviceManager.ResponseByRequest(device.Path, request, tokenSource.Token));
    }

    public IResponse ExecuteCommand(IUsbDevice device, string command, string parameters)
    {
      // Blocks on Result, so a failure in the async path arrives wrapped in an AggregateException.
      return ExecuteCommandAsync(device, command, parameters).Result;
    }

    public IResponse ExecuteCommand(IUsbDevice device, IRequest request)
    {
      return ExecuteCommandAsync(device, request).Result;
    }

    private void InitializeServices()
    {

      // Device discovery runs only here, once per Setup.
      _hidDeviceManager = IoCContainer.Resolve<IHidDeviceManager>();
      _hidDeviceManager.SearchForDevices();

      _hidCommandFactory = IoCContainer.Resolve<IHidCommandFactory>();
      _commandDefinitionService = IoCContainer.Resolve<ICommandDefinitionService>();
      _messageTransformationService = IoCContainer.Resolve<IMessageTransformationService>();

      _fileService = IoCContainer.Resolve<IFileService>();

      _hidDeviceManager.MessageHandler += (s, e) => { _logger.Debug(e.Message); };
      _hidCommandFactory.MessageHandler += (s, e) => { _logger.Debug(e.Message); };
      // IFileService is a singleton, so this is the same instance as _fileService.
      IoCContainer.Resolve<IFileService>().MessageHandler += (s, e) => { _logger.Debug(e.Message); };
      IoCContainer.Resolve<IScriptService>().MessageHandler += (s, e) => { _logger.Debug(e.Message); };
      // The diagnostics service is resolved when each event fires, not at setup. As a singleton it
      // is still one shared instance, which saves the event payload as a command bundle.
      IoCContainer.Resolve<IScriptService>().DiagnosticsHandler += (s, e) => { IoCContainer.Resolve<IDiagnosticsService>().SaveCommandBundle(e.Payload); };
    }

    private void ConfigureServices(Container iocContainer)
    {

      // Moq's default loose mock returns default values, so no logging call throws.
      _logger = IsFileLoggerActive ? GetLogger() : new Mock<ILog>().Object;

      // Makes this logger instance resolvable from the container.
      iocContainer.RegisterInstance(_logger);

      _logger.Info("Selnovik.Bootstrapper gestartet");
      iocContainer.Register<ICommandDefinitionService, CommandDefinitionService>(Reuse.Singleton);
      iocContainer.Register<IHidCommandFactory, HidCommandFactory>(Reuse.Singleton);
      iocContainer.Register<IHidDeviceDispatcher, HidDeviceDispatcher>(Reuse.ScopedOrSingleton);
      iocContainer.Register<IHidDeviceManager, HidDeviceManager>(Reuse.Singleton);
      iocContainer.Register<IHidDeviceFactory, HidDeviceFactory>(Reuse.ScopedOrSingleton);
      iocContainer.Register<IHidDeviceBuilder, HidDeviceBuilder>(Reuse.ScopedOrSingleton);
      iocContainer.Register<IDeviceDefinitionRepository, DeviceDefinitionRepository>(Reuse.ScopedOrSingleton);
      iocContainer.Register<IHidDeviceRepository<TransactionResultMessage, SelnovikHidDevice>, HidDeviceStaticRepository>(Reuse.Singleton);
      // No reuse is given here, so DryIoc creates a new instance on every resolve. Context keeps
      // the one it resolved during setup.
      iocContainer.Register<IMessageTransformationService, MessageTransformationService>();
      iocContainer.Register<IExecutionService, ExecutionService>(Reuse.Singleton);
      iocContainer.Register<IFileService, FileService>(Reuse.Singleton);
      iocContainer.Register<IPasswordService, PasswordServiceDummy>(Reuse.Singleton);
      iocContainer.Register<IScriptService, ScriptService>(Reuse.Singleton);
      iocContainer.Register<IScriptCalculationService, ScriptCalculationService>(Reuse.ScopedOrSingleton);
      iocContainer.Register<IDiagnosticsRepository<TransactionResultMessage, DiagnosticDevice, CommandBundle>, DiagnosticsFileRepository>(Reuse.Singleton);
      iocContainer.Register<ICompositeCommandFactory, CompositeCommandFactory>();
      iocContainer.Register<IDiagnosticsService, DiagnosticsService>(Reuse.Singleton);
      iocContainer.Register<IScriptFactory, ScriptFactory>();
    }


    public ILog GetLogger()
    {
      // Reads log4net.config from the application base directory, which may differ from
      // WorkingDirectory. The logger named "Root" is then taken from this assembly's repository.
      XmlConfigurator.Configure(new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config")));
      return LogManager.GetLogger(GetType().Assembly, "Root");
    }
  }
}
