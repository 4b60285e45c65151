/*
 * Sets up application startup on Prism's Unity bootstrapper. It supplies a Log4Net-backed logger,
 * a fixed in-code catalog of ten feature modules, container registrations for services, windows,
 * views and view models, and the shell. The base UnityBootstrapper drives the order: it reads
 * LoggerFacade, lets ConfigureContainer fill the container, then calls CreateShell and initializes
 * the modules from the catalog that GetModuleCatalog returns. Every registration here uses
 * ContainerControlledLifetimeManager, so each interface resolves to one shared instance for the
 * life of the container, and the shell is built from that same container.
 */
using System.Windows;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Logger;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Modularity;
using IPhoneRecovery.Infrastructure.Services;
using Microsoft.Practices.Unity;
using IPhoneRecovery.Core.ViewModels;
using IPhoneRecovery.Core.Views;
using IPhoneRecovery.DeviceManagement.Views;
using IPhoneRecovery.Infrastructure.ExportServer;
using IPhoneRecovery.Splash.Views;
using IPhoneRecovery.DeviceManagement;
using IPhoneRecovery.Infrastructure.Updates;
using IPhoneRecovery.Core.Views.DashboardButton;
using IPhoneRecovery.Splash.ViewModels;
using IPhoneRecovery.Splash;

namespace IPhoneRecovery.Core
{
    /// <summary>
    /// Each override below supplies one stage that the base bootstrapper's run sequence calls, so
    /// none of these methods is called directly from here.
    /// </summary>
    public class IPhoneRecoveryBootstrapper : UnityBootstrapper
    {

        /// <summary>
        /// Created when the bootstrapper itself is constructed, so a logger already exists before
        /// the container does and the base class can log its own startup steps through it.
        /// </summary>
        private ILoggerFacade logger = new Log4NetLogger();

        protected override ILoggerFacade LoggerFacade
        {
            // Returns the same field on every read, so all framework logging goes through one
            // Log4NetLogger instance.
            get { return logger; }
        }

        protected override IModuleCatalog GetModuleCatalog()
        {
            // A plain ModuleCatalog filled in code, so the set of feature modules is fixed at
            // build time and adding or removing one means editing this chain.
            var moduleCatalog = new ModuleCatalog();
            // AddModule returns the catalog itself, which is what lets the calls chain. Each entry
            // is given as a type, so every module named here must be referenced by this assembly
            // at compile time.
            moduleCatalog
                .AddModule(typeof(DeviceInfoModule.DeviceInfoModule))
                .AddModule(typeof(DecryptBackupModule.DecryptBackupModule))
                .AddModule(typeof(CalendarsModule.CalendarsModule))
                .AddModule(typeof(CallHistoryModule.CallHistoryModule))
                .AddModule(typeof(ContactsModule.ContactsModule))
                .AddModule(typeof(DcmiModule.DcmiModule))
                .AddModule(typeof(InternetHistoryModule.InternetHistoryModule))
                .AddModule(typeof(MessagesModule.MessagesModule))
                .AddModule(typeof(Notesmodule.NotesModule))
                .AddModule(typeof(WhatsAppModule.WhatsAppModule));
            // The base bootstrapper initializes the application's modules from the catalog
            // returned here.
            return moduleCatalog;
        }

        /// <summary>
        /// Maps interfaces to concrete classes before the base call. Modules and views that ask the
        /// container for these interfaces get whatever class is bound here.
        /// </summary>
        protected override void ConfigureContainer()
        {
            // ContainerControlledLifetimeManager makes the container hand out one instance per
            // interface for its whole life. As a result, settings, device, backup, license,
            // analytics, update and export services act as shared state for everything that
            // resolves them.
            Container.RegisterType<IApplicationSettings, ApplicationSettings.Common.ApplicationSettings>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IApplicationConfigurationLoader, ApplicationConfigurationLoader>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IApplicationCore, ApplicationCore>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IChangeSkinManager, ChangeSkinManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDeviceManager, DeviceManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IBackupConnectorService, BackupConnectorService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IIOSBackupLoaderService, IOSBackupLoaderService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDeviceLicenseManagementService, DeviceLicenseManagementService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDeviceLicenseManagementService, DeviceLicenseManagementService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRegionsService, RegionsService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IConnectedDeviceProvider, ConnectedDeviceProvider>(new ContainerControlledLifetimeManager());
            // Anything resolved as IAnalyticsApi gets MixPanelAnalyticsApi, so changing this one
            // mapping changes the provider for all such consumers.
            Container.RegisterType<IAnalyticsApi, MixPanelAnalyticsApi>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISoftwareUpdateService, SoftwareUpdateService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IExportToServerService, ExportToServerService>(new ContainerControlledLifetimeManager());

            //windows
            Container.RegisterType<IRateExportExperienceWindow, RateExportExperienceWindow>(new ContainerControlledLifetimeManager());
            // The numbered export-to-device steps are separate singleton views. Showing a step
            // again therefore reuses the same object, with whatever state it held the last time.
            Container.RegisterType<IFirstExportToDeviceView, FirstExportToDeviceView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISecondExportToDeviceView, SecondExportToDeviceView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IThirdExportToDeviceView, ThirdExportToDeviceView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IFourthExportToDeviceView, FourthExportToDeviceView>(new ContainerControlledLifetimeManager());
            // The only view model in this group. The fourth step's view and its view model resolve
            // as two independent singletons, and nothing here links one to the other.
            Container.RegisterType<IFourthExportToDeviceViewModel, FourthExportToDeviceViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IFifthExportToDeviceView, FifthExportToDeviceView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IConnectDeviceExportToDeviceControlView, ConnectDeviceExportToDeviceControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDeviceSwNotInstalledExportToDeviceControlView, DeviceSwNotInstalledExportToDeviceControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDeviceIsConnectingExportToDeviceControlView, DeviceIsConnectingExportToDeviceControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ITrustComputerExportToDeviceControlView, TrustComputerExportToDeviceControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IExportToConnectedDeviceProvider, ExportToConnectedDeviceProvider>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IUpgradeLicenseView, UpgradeLicenseView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IActivationView, ActivationView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IReactivationView, ReactivationView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRetailActivationCodeView, RetailActivationCodeView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ITrialActivationCodeView, TrialActivationCodeView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ITrialLicenseView, TrialLicenseView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDeviceLicenceManagementMainWindow, DeviceLicenceManagementMainWindow>(new ContainerControlledLifetimeManager());
            // The concrete class is qualified with the DecryptBackupModule namespace, the same
            // namespace as the module added to the catalog above.
            Container.RegisterType<IEncryptedBackupMainWindow, DecryptBackupModule.EncryptedBackupMainWindow>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IExportToDeviceMainWindow, ExportToDeviceMainWindow>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IConfirmationDialogView, ConfirmationDialogView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILoadingView, LoadingView>(new ContainerControlledLifetimeManager());
            // The splash view is registered like the other windows, as a single shared instance.
            Container.RegisterType<ISplashView, SplashView>(new ContainerControlledLifetimeManager());

            //Views
            Container.RegisterType<IDiscountDialogWindow, DiscountDialogWindow>(new ContainerControlledLifetimeManager());
            // Because view models are singletons too, every resolve of one of these interfaces
            // returns the same view model object, wherever it is resolved from.
            Container.RegisterType<IConfirmationDialogViewModel, ConfirmationDialogViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILoadingViewModel, LoadingViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISplashViewModel, SplashViewModel>(new ContainerControlledLifetimeManager());
            // One BackgroundAsyncOperation instance is shared by every consumer that resolves the
            // interface.
            Container.RegisterType<IBackgroundAsyncOperation, BackgroundAsyncOperation>(new ContainerControlledLifetimeManager());

            Container.RegisterType<IAnalysingDeviceControlView, AnalysingDeviceControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IAnalysingDeviceControlViewModel, AnalysingDeviceControlViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDashboardButtonView, DashboardButtonView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IScanReportDialogWindowView, ScanReportDialogWindow>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IScanReportDialogWindowViewModel, ScanReportDialogWindowViewModel>(new ContainerControlledLifetimeManager());

            Container.RegisterType<ITopMainPanelControlView, TopMainPanelControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ITopMainPanelControlViewModel, TopMainPanelControlViewModel>(new ContainerControlledLifetimeManager());

            Container.RegisterType<ILoadingDataPanelControlView, LoadingDataPanelControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILoadingDataPanelControlViewModel, LoadingDataPanelControlViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILoadedDataPanelControlView, LoadedDataPanelControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILoadedDataPanelControlViewModel, LoadedDataPanelControlViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRecoveryFromButtonsPanelControlView, RecoveryFromButtonsPanelControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRecoveryFromButtonsPanelControlViewModel, RecoveryFromButtonsPanelControlViewModel>(new ContainerControlledLifetimeManager());

            Container.RegisterType<IChooseIOSBackupControlView, ChooseIOSBackupControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IChooseIOSBackupControlViewModel, ChooseIOSBackupControlViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IBlankScreenControlView, BlankScreenControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDeviceIsConnectingControlView, DeviceIsConnectingControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDeviceSwNotInstalledControlView, DeviceSwNotInstalledControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IConnectDeviceControlView, ConnectDeviceControlView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDeviceConnectedControlView, DeviceConnectedControlView>(new ContainerControlledLifetimeManager());

            // The three device-slot dialogs are separate window types, each kept as its own single
            // instance.
            Container.RegisterType<IAllDeviceSlotsUsedDialogWindow, AllDeviceSlotsUsedDialogWindow>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IOneDeviceSlotAboutToUseDialogWindow, OneDeviceSlotAboutToUseDialogWindow>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILastAvailableDeviceSlotAboutToUseDialogWindow, LastAvailableDeviceSlotAboutToUseDialogWindow>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IExportDialogWindow, ExportDialogWindow>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IExportDialogWindowViewModel, ExportDialogWindowViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IExportingDialogWindowView, ExportingDialogWindowView>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IExportingDialogWindowViewModel, ExportingDialogWindowViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IConnectingDeviceTroubleshootingDialogWindow, ConnectingDeviceTroubleshootingDialogWindow>(new ContainerControlledLifetimeManager());
            
            // The modules shell view and its model are registered as a pair, like the panel views
            // and view models above.
            Container.RegisterType<IModulesViewShell, ModulesViewShell>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IModulesViewShellModel, ModulesViewShellModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISearchTextBoxControlView, SearchTextBoxControlView>(new ContainerControlledLifetimeManager());

            Container.RegisterType<ITrustComputerControlView, TrustComputerControlView>(new ContainerControlledLifetimeManager());

            // CreateShell resolves IShellPresenter and takes its View, so this pair together
            // decides which window becomes the shell. MainWindow is the class bound to IShellView.
            Container.RegisterType<IShellPresenter, ShellPresenter>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IShellView, MainWindow>(new ContainerControlledLifetimeManager());

            // The base call runs only after all the registrations above. It also registers the
            // logger and the catalog from GetModuleCatalog, along with the framework's default
            // services.
            base.ConfigureContainer();
        }

        protected override DependencyObject CreateShell()
        {
            // Resolving the presenter lets Unity construct it, filling its constructor arguments
            // from the mappings above. As a singleton, it is the same presenter that any later
            // resolve returns.
            var shellPresenter = Container.Resolve<IShellPresenter>();
            var shellView = shellPresenter.View;

            // The as cast yields null rather than throwing if View is not a DependencyObject. The
            // base bootstrapper uses the returned object as the shell that regions are attached
            // to.
            return shellView as DependencyObject;
        }
    }
}
