/*
 * Builds the device-info module button and sends its clicks through the event aggregator instead
 * of activating the panel directly. A click publishes HomePageItemSelectedEvent carrying the
 * device-info title. This control also subscribes to that event on the UI thread. When the title
 * matches, it selects its button and activates the device-info view in the shell region; any other
 * module name deselects it. The on/off images are chosen by a prefix read from application
 * configuration, and the OnInitialized handler gives the control to the skin manager.
 */
using IPhoneRecovery.Infrastructure.Behaviours;
using IPhoneRecovery.Infrastructure.Events;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using IPhoneRecovery.DeviceInfoModule.DeviceInfoPanel;
using IPhoneRecovery.ApplicationSettings.Common;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.DeviceInfoModule.DeviceInfoButton
{
    /// <summary>
    /// Interaction logic for DeviceInfoButtonView.xaml
    /// </summary>
    public partial class DeviceInfoButtonView : UserControl, IDeviceInfoButtonView
    {
        private readonly BaseButtonView baseButtonView;
        private IEventAggregator eventAggregator;
        private IRegionManager regionManager;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IServiceLocator serviceLocator;
        private IChangeSkinManager changeSkinManager;

        public DeviceInfoButtonView(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader,
            IApplicationSettings applicationSettings, IChangeSkinManager changeSkinManager, IRegionManager regionManager)
        {
            // Assigned before InitializeComponent because DeviceInfoButtonView_OnInitialized reads
            // it, and an Initialized handler on this control can run during that call.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();

            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            baseButtonView = new BaseButtonView();
            // The subkey is the file-name prefix: a value of Abc gives
            // Resources/Abc_DEVICEINFO_on.png and Abc_DEVICEINFO_off.png as pack URIs relative to
            // this assembly.
            string strValue = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;
            string strOnPath = "/IPhoneRecovery.DeviceInfoModule;component/Resources/" + strValue + "_DEVICEINFO_on.png";
            string strOffPath = "/IPhoneRecovery.DeviceInfoModule;component/Resources/" + strValue + "_DEVICEINFO_off.png";
            BitmapImage ImageOn = new BitmapImage(new Uri(strOnPath, UriKind.Relative));
            BitmapImage ImageOff = new BitmapImage(new Uri(strOffPath, UriKind.Relative));

            // Built like the other module buttons: on when selected or hovered, off otherwise.
            Button button = baseButtonView.InitializeButtonImageComponent(Properties.Resources.DeviceInfoTitle,
                ImageOn, ImageOff, ImageOn, ImageOff, Resources["TransparentImageButton"] as Style);
            // The button is created in code and added to the panel from the XAML, so its click
            // handler is attached here.
            MainStackPanel.Children.Add(button);
            button.Click += DeviceInfoButtonOnClick;
            // The control gets back its own click publications, along with those of other
            // publishers. Its selection state is therefore updated only in
            // HomePageItemSelectedChanged. UIThread makes the handler run on the dispatcher
            // because it changes button visuals and the active region view.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Subscribe(HomePageItemSelectedChanged, ThreadOption.UIThread);
        }

        public IDeviceInfoButtonViewModel Model
        {
            get
            {
                // Returns null when DataContext is not an IDeviceInfoButtonViewModel.
                return this.DataContext as IDeviceInfoButtonViewModel;
            }

            set
            {
                this.DataContext = value;
            }

        }

        private void HomePageItemSelectedChanged(HomePageItemSelectedEvent homePageItemSelectedEvent)
        {
            // Matching is plain string equality against the same resource title that
            // DeviceInfoButtonOnClick publishes.
            if (homePageItemSelectedEvent.ModuleName.Equals(Properties.Resources.DeviceInfoTitle))
            {
                ActivateView();
            }
            else
            {
                // Only a selected button is deselected, so events for other modules leave an idle
                // button as it is.
                if (baseButtonView.ButtonSelected)
                {
                    baseButtonView.DeSelectButton();
                }
            }
        }

        private void ActivateView()
        {
            baseButtonView.SelectButton();
            IRegion shellRegion = regionManager.Regions["ModulesViewShellRegion"];
            // The view is found by the full type name of IDeviceInfoView, so it must be in the
            // region under that exact name.
            object objDeviceInfoView = shellRegion.GetView(typeof(IDeviceInfoView).ToString());
            shellRegion.Activate(objDeviceInfoView);
        }

        private void DeviceInfoButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Publishing instead of calling ActivateView lets every subscriber, this one included,
            // react to the same selection.
            HomePageItemSelectedEvent homePageItemSelectedEvent = eventAggregator.GetEvent<HomePageItemSelectedEvent>();
            HomePageItemSelectedEvent homePageItemSelectedEvent2 = new HomePageItemSelectedEvent();
            homePageItemSelectedEvent2.ModuleName = Properties.Resources.DeviceInfoTitle;
            homePageItemSelectedEvent.Publish(homePageItemSelectedEvent2);
        }

        private void DeviceInfoButtonView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddModuleButtonResource(DeviceInfoModuleButtonUserControl);
        }

    }
}
