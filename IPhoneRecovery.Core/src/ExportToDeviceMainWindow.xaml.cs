/*
 * Runs the export-to-device dialog as a wizard whose pages are views in the
 * "ExportToDeviceMainWindowContent" region. ShowPageAccordingToState maps each operation state to
 * one page. It resolves that page through the service locator the first time, reactivates the
 * stored instance on later visits, and then sets the title bar and any page data. Page views call
 * back into it through IExportToDeviceMainWindow to move between steps. Loading the window and
 * closing it both go to the SecondStepEnd page. Closing only hides the window and tells the export
 * provider to stop reporting progress and stop searching for a device.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.ExportServer;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework;
using MixModes.Synergy.VisualFramework.Windows;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace IPhoneRecovery.Core
{
    /// <summary>
    /// Interaction logic for ExportToDeviceMainWindow.xaml
    /// </summary>
    public partial class ExportToDeviceMainWindow : DialogCustomWindow, IExportToDeviceMainWindow
    {
        /// <summary>
        /// Holds the region registry; ShowPageAccordingToState looks up the content region in it by
        /// name on every call.
        /// </summary>
        public readonly IRegionManager regionManager;
        /// <summary>
        /// Reassigned at the start of every ShowPageAccordingToState call rather than cached once
        /// in the constructor.
        /// </summary>
        private IRegion contentRegion;

        private readonly IApplicationSettings applicationSettings;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IServiceLocator serviceLocator;

        /// <summary>
        /// Component paths into the Infrastructure assembly's Resources folder; the constructor
        /// turns each one into a BitmapImage with a relative Uri.
        /// </summary>
        private string imageFirstStepUri;
        private string imageSecondStepUri;
        private string imageThirdStepUri;
        private BitmapImage bitmapImageButtonFirstStep;
        private BitmapImage bitmapImageButtonSecondStep;
        private BitmapImage bitmapImageButtonThirdStep;

        /// <summary>
        /// Localized titles read once at construction; the connection-state pages compare them with
        /// MainTitle.Text before assigning.
        /// </summary>
        private string exportToDeviceDeviceNotConnectedTitle;
        private string exportToDeviceDeviceIsConnectingTitle;

        /// <summary>
        /// Hold the results of the last SecondStepBegin run; if the user info lookup returns null,
        /// connectionTokenDTO keeps its earlier value because the method returns before requesting
        /// a new token.
        /// </summary>
        public ApiUserInfo apiUserInfo { get; set; }
        public ConnectionTokenDTO connectionTokenDTO { get; set; }

        public ExportToDeviceMainWindow(IApplicationSettings applicationSettings, IRegionManager regionManager,
            IChangeSkinManager changeSkinManager, IServiceLocator serviceLocator,
            IApplicationConfigurationLoader applicationConfigurationLoader)
        {
            // Set before InitializeComponent because the Initialized handler below reads it, and
            // WPF can raise Initialized while InitializeComponent loads the XAML.
            this.changeSkinManager = changeSkinManager;
            this.InitializeComponent();
            this.regionManager = regionManager;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.serviceLocator = serviceLocator;

            imageFirstStepUri = "/IPhoneRecovery.Infrastructure;component/Resources/step-1.png";
            imageSecondStepUri = "/IPhoneRecovery.Infrastructure;component/Resources/step-2.png";
            imageThirdStepUri = "/IPhoneRecovery.Infrastructure;component/Resources/step-3.png";
            bitmapImageButtonFirstStep = new BitmapImage(new System.Uri(imageFirstStepUri, UriKind.Relative));
            bitmapImageButtonSecondStep = new BitmapImage(new System.Uri(imageSecondStepUri, UriKind.Relative));
            bitmapImageButtonThirdStep = new BitmapImage(new System.Uri(imageThirdStepUri, UriKind.Relative));

            // The language dictionary is applied to Resources first, so the two title lookups
            // below resolve against it.
            LanguagesManager.SetLanguageDictionary(this.Resources);

            // FindResource throws if a key is missing, and the cast requires each resource to be a
            // string.
            exportToDeviceDeviceNotConnectedTitle = (string)FindResource("ExportToDeviceDeviceNotConnectedTitle");
            exportToDeviceDeviceIsConnectingTitle = (string)FindResource("ExportToDeviceDeviceIsConnectingTitle");
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The first page shown on load is SecondStepEnd, the same page the close handler
            // resets to.
            ShowPageAccordingToState(ExportToDeviceGuiOperationState.SecondStepEnd);
        }

        public new bool? ShowDialog()
        {
            // Owner is taken from the shell view each time the dialog opens, so the dialog stays
            // in front of the main window; the cast requires the registered IShellView to be a
            // Window.
            Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            return base.ShowDialog();
        }

        public void ShowPageAccordingToState(ExportToDeviceGuiOperationState operationState)
        {
            contentRegion = regionManager.Regions["ExportToDeviceMainWindowContent"];

            // A state with no case below changes nothing except contentRegion.
            switch (operationState)
            {
                case ExportToDeviceGuiOperationState.FirstStep:
                    {
                        MainWindowTitleGrid.Visibility = Visibility.Visible;
                        // typeof(...).ToString() gives the namespace-qualified type name, which
                        // serves as the view's name in the region: the first visit resolves and
                        // adds the view under that name, and every later visit finds and
                        // reactivates the same instance.
                        object view = contentRegion.GetView(typeof(IFirstExportToDeviceView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<IFirstExportToDeviceView>();
                            contentRegion.Add(view, typeof(IFirstExportToDeviceView).ToString());
                            contentRegion.Activate(view);
                        }
                    }
                    break;
                case ExportToDeviceGuiOperationState.SecondStepBegin:
                    {
                        MainWindowTitleGrid.Visibility = Visibility.Visible;
                        IExportToServerService exportToServerService = ServiceLocator.Current.GetInstance<IExportToServerService>();
                        IRegionsService regionsService = ServiceLocator.Current.GetInstance<IRegionsService>();

                        // User info is requested for the device held by the regions service; a
                        // null result ends this step before any token is requested.
                        apiUserInfo = exportToServerService.GetApiUserInfo(regionsService.DeviceInfo);

                        if (apiUserInfo == null)
                        {
                            IAnalyticsApi _analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                            _analyticsApi.PublishMessageEvent("Api User Info could not be retrieved.");

                            // Returning here leaves the previously active page and the title text
                            // unchanged, apart from the title grid made visible above.
                            return;
                        }

                        // A new token is requested every time this state is shown, not only on the
                        // first visit.
                        connectionTokenDTO = exportToServerService.GenerateConnectionToken(apiUserInfo);
                        // A server error gives no token: the page is then shown without one.
                        string token = connectionTokenDTO != null ? connectionTokenDTO.Token : null;

                        // GetView returns object, so the cast is needed to reach
                        // SetBottomConnectionTokenTextBlock; any view stored under this name must
                        // implement the interface.
                        ISecondExportToDeviceView view = (ISecondExportToDeviceView)contentRegion.GetView(typeof(ISecondExportToDeviceView).ToString());
                        if (view != null)
                        {
                            view.SetBottomConnectionTokenTextBlock(token);
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<ISecondExportToDeviceView>();
                            contentRegion.Add(view, typeof(ISecondExportToDeviceView).ToString());
                            contentRegion.Activate(view);
                        }

                        // Runs after both branches, so a newly created view also receives the
                        // token; a reused view is given the same value a second time.
                        view.SetBottomConnectionTokenTextBlock(token);
                    }
                    break;
                case ExportToDeviceGuiOperationState.SecondStepEnd:
                    {
                        MainWindowTitleGrid.Visibility = Visibility.Visible;
                        object view = contentRegion.GetView(typeof(IThirdExportToDeviceView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<IThirdExportToDeviceView>();
                            contentRegion.Add(view, typeof(IThirdExportToDeviceView).ToString());
                            contentRegion.Activate(view);
                        }
                    }
                    break;
                case ExportToDeviceGuiOperationState.ThirdStep:
                    {
                        MainWindowTitleGrid.Visibility = Visibility.Visible;
                        IFourthExportToDeviceView view = (IFourthExportToDeviceView)contentRegion.GetView(typeof(IFourthExportToDeviceView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            // Unlike the other pages, this one is obtained by resolving its view
                            // model and taking the model's View.
                            view = serviceLocator.GetInstance<IFourthExportToDeviceViewModel>().View;
                            contentRegion.Add(view, typeof(IFourthExportToDeviceView).ToString());
                            contentRegion.Activate(view);
                        }

                        // StartExport runs on every entry to ThirdStep, whether the view is new or
                        // reused.
                        view.StartExport();
                    }
                    break;
                case ExportToDeviceGuiOperationState.ExportDone:
                    {
                        // ExportDone, TrustComputer and DeviceSwNotInstalled hide the title grid;
                        // Hidden keeps its layout space, so the page content does not shift.
                        MainWindowTitleGrid.Visibility = Visibility.Hidden;
                        IFifthExportToDeviceView view = (IFifthExportToDeviceView)contentRegion.GetView(typeof(IFifthExportToDeviceView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<IFifthExportToDeviceView>();
                            contentRegion.Add(view, typeof(IFifthExportToDeviceView).ToString());
                            contentRegion.Activate(view);
                        }

                        // The high-rating layout is applied on every entry, not only when the view
                        // is first created.
                        view.SetHighRatingLayout();
                    }
                    break;
                case ExportToDeviceGuiOperationState.DeviceIsNotConnected:
                    {
                        MainWindowTitleGrid.Visibility = Visibility.Visible;
                        IConnectDeviceExportToDeviceControlView view = (IConnectDeviceExportToDeviceControlView)contentRegion.GetView(typeof(IConnectDeviceExportToDeviceControlView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<IConnectDeviceExportToDeviceControlView>();
                            contentRegion.Add(view, typeof(IConnectDeviceExportToDeviceControlView).ToString());
                            contentRegion.Activate(view);
                        }

                        // Only the two connection states change MainTitle, and other states leave
                        // the last title in place; the comparison skips assigning an identical
                        // string.
                        if (MainTitle.Text.Equals(exportToDeviceDeviceNotConnectedTitle) == false)
                            MainTitle.Text = exportToDeviceDeviceNotConnectedTitle;
                    }
                    break;
                case ExportToDeviceGuiOperationState.DeviceIsConnecting:
                    {
                        MainWindowTitleGrid.Visibility = Visibility.Visible;
                        IDeviceIsConnectingExportToDeviceControlView view = (IDeviceIsConnectingExportToDeviceControlView)contentRegion.GetView(typeof(IDeviceIsConnectingExportToDeviceControlView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<IDeviceIsConnectingExportToDeviceControlView>();
                            contentRegion.Add(view, typeof(IDeviceIsConnectingExportToDeviceControlView).ToString());
                            contentRegion.Activate(view);
                        }

                        if (MainTitle.Text.Equals(exportToDeviceDeviceIsConnectingTitle) == false)
                            MainTitle.Text = exportToDeviceDeviceIsConnectingTitle;
                    }
                    break;
                case ExportToDeviceGuiOperationState.TrustComputer:
                    {
                        MainWindowTitleGrid.Visibility = Visibility.Hidden;
                        ITrustComputerExportToDeviceControlView view = (ITrustComputerExportToDeviceControlView)contentRegion.GetView(typeof(ITrustComputerExportToDeviceControlView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<ITrustComputerExportToDeviceControlView>();
                            contentRegion.Add(view, typeof(ITrustComputerExportToDeviceControlView).ToString());
                            contentRegion.Activate(view);
                        }
                    }
                    break;
                case ExportToDeviceGuiOperationState.DeviceSwNotInstalled:
                    {
                        MainWindowTitleGrid.Visibility = Visibility.Hidden;
                        IDeviceSwNotInstalledExportToDeviceControlView view = (IDeviceSwNotInstalledExportToDeviceControlView)contentRegion.GetView(typeof(IDeviceSwNotInstalledExportToDeviceControlView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<IDeviceSwNotInstalledExportToDeviceControlView>();
                            contentRegion.Add(view, typeof(IDeviceSwNotInstalledExportToDeviceControlView).ToString());
                            contentRegion.Activate(view);
                        }
                    }
                    break; 
            }
        }

        public override void OnDialogCustomWindowCloseClick(object source, MouseButtonEventArgs args)
        {
            // Only a press with ClickCount 1 acts, so the second press of a double click, which
            // reports 2, does nothing more.
            if (args.ClickCount == 1)
            {
                // The window is hidden rather than closed because a closed WPF window cannot be
                // shown again, and this instance is reused.
                Hide();
                // Resetting the page here means the next ShowDialog opens on SecondStepEnd.
                ShowPageAccordingToState(ExportToDeviceGuiOperationState.SecondStepEnd);
                var _exportToConnectedDeviceProvider = ServiceLocator.Current.GetInstance<IExportToConnectedDeviceProvider>();
                // The provider comes from the global ServiceLocator; progress reporting is
                // switched off first, then the device search is stopped.
                _exportToConnectedDeviceProvider.StopReportingProgress = true;
                _exportToConnectedDeviceProvider.StopSearchingForConnectedDevice();
            }
        }

        /// <summary>
        /// Implemented explicitly so callers that hold only IExportToDeviceMainWindow can hide the
        /// window; it forwards to Window.Hide.
        /// </summary>
        void IExportToDeviceMainWindow.Hide()
        {
            this.Hide();
        }

        private void ExportToDeviceDialogCustomWindow_OnInitialized(object sender, EventArgs e)
        {
            // Registers the window's root element with the skin manager; this depends on
            // changeSkinManager being assigned before InitializeComponent.
            this.changeSkinManager.AddSkinResource(this.ExportToDeviceDialogCustomWindow);
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the background moves keyboard focus to the main grid and away from any
            // input control; Focus succeeds only if the grid is focusable.
            ExportToDeviceMainWindowMainGrid.Focus();
        }
    }
}
