/*
 * Turns the menu's actions into bindable commands. Device search goes to the injected HID device
 * manager, and reading or resetting error codes is only published as GenericCommand events. The
 * about box, quick-start guide and log viewer are handled here through message boxes and external
 * processes.
 */
using Infrastructure.Mvvm;
using Selnovik.TeleshakeAcUsb;
using Selnovik.TeleshakeAcUsb.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace TopMenu.ViewModels
{
    /// <summary>
    /// Each command property builds a new DelegateCommand on every read, and none has a can-execute
    /// check, so all of them are always enabled.
    /// </summary>
    public class TopMenuViewModel : BindableBase
    {
        private readonly IHidDeviceManager _hidDeviceManager;
        private readonly IEventAggregator _eventAggregator;
        public ObservableCollection<UsbDevice> SelnovikHidDevices { get; } = new ObservableCollection<UsbDevice>();

        /// <summary>
        /// Function to Search for USB HID Devices
        /// </summary>
        public ICommand GetDevices => new DelegateCommand(async () => await _hidDeviceManager.SearchForDevicesAsync());

        /// <summary>
        /// Function to show the Version Number and contact information
        /// </summary>
        public ICommand GetAssemblyInfo => new DelegateCommand(() => MessageBox.Show("Teleshake (95) AC USB - Device Manager" + Environment.NewLine +
            "Version: " + $"{Assembly.GetEntryAssembly().GetName().Version}" + Environment.NewLine + "Copyright © 2024" +
            Environment.NewLine + Environment.NewLine + "SELNOVIK" + Environment.NewLine + "Example Lab Equipment Ltd" + Environment.NewLine + "Sample Street 1" + Environment.NewLine + "12345 Sampletown / Country" +
            Environment.NewLine + Environment.NewLine + "Contact SELNOVIK Support:" + Environment.NewLine + "Phone: +00 00 000000 - 121" + Environment.NewLine +
            "Email: support@vendor.example" + Environment.NewLine + Environment.NewLine + "Contact SELNOVIK Sales:" + Environment.NewLine + "Phone: +00 00 000000-120" + Environment.NewLine +
            "Email: sales@vendor.example" + Environment.NewLine + "http://www.vendor.example", "About", MessageBoxButton.OK, MessageBoxImage.Information));

        /// <summary>
        /// Function to get SELNOVIK manual.
        /// </summary>
        public ICommand GetManual => new DelegateCommand(() => {
            // Any failure, such as a missing PDF, ends in the warning below instead of an
            // exception.
            try
            {
                // The guide is looked up beside this module's assembly, not in the working
                // directory.
                var quickStartGuidePath = Path.Combine(
                Path.GetDirectoryName(this.GetType().Assembly.Location),
                "Teleshake_95_AC_USB-QuickStartGuide.pdf");

                // UseShellExecute lets the operating system open the PDF with its default program;
                // a document path can't be started directly.
                Process.Start(new ProcessStartInfo { FileName = quickStartGuidePath, UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show("Could not show Quickstart_Teleshake_AC_USB.pdf in Browser. " +
                    "Please open it in application directory or enter valid Browser " +
                    "Exe Path in selction 'PathToBrowserExe' of file Selnovik.TeleshakeAcUsb.Developer.App.dll.config .", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        });

        /// <summary>
        /// Read ErrorCode
        /// </summary>
        public ICommand ReadErrors => new DelegateCommand(() => _eventAggregator.GetEvent<PubSubEvent<GenericCommand>>().Publish(new GenericCommand("REC", "", 0)));

        /// <summary>
        /// Reset Error Code
        /// </summary>
        public ICommand ResetErrors => new DelegateCommand(() => _eventAggregator.GetEvent<PubSubEvent<GenericCommand>>().Publish(new GenericCommand("SEC", "", 0)));

        /// <summary>
        /// open log file
        /// </summary>
        public ICommand OpenLogFile => new DelegateCommand(() =>
        {
            // Tries the configured viewer, then Notepad, and gives up silently if both fail.
            try
            {
                // A missing PathToTextFileViewer key yields null, so Process.Start throws and the
                // Notepad fallback runs.
                Process.Start(ConfigurationManager.AppSettings["PathToTextFileViewer"], GetLogFilePath());
            }
            catch
            {
                try
                {
                    // GetLogFilePath runs again here, so a config error from the first try fails
                    // this one too and is swallowed.
                    Process.Start("notepad.exe", GetLogFilePath());
                }
                catch { }
            }
        });

        public TopMenuViewModel(IHidDeviceManager hidDeviceManager, IEventAggregator eventAggregator)
        {
            this._hidDeviceManager = hidDeviceManager;
            this._eventAggregator = eventAggregator;
        }

        private string GetLogFilePath()
        {
            var xmlDocument = new XmlDocument();
            // The program's own configuration file, beside it whatever the current directory.
            xmlDocument.Load(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath);
            // Takes the value of the first file element under any appender in document order; if
            // none matches, the null result throws. A relative name lies beside the program, as
            // log4net writes it.
            return Path.Combine(AppContext.BaseDirectory, xmlDocument.DocumentElement.SelectSingleNode("//appender/file/@value").Value);
        }
    }
}
