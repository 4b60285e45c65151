/*
 * Builds the Messages navigation button and connects it to the module's list view. The constructor
 * picks four images for the current skin, creates the button through a BaseButtonView and
 * subscribes to HomePageItemSelectedEvent. A click only publishes that event. Subscribers, this
 * view included, then react in their handlers: this view selects itself and shows the messages
 * list in the shell region when the name matches, and otherwise deselects itself. The Disable and
 * Enable methods switch the button and its tooltip as the availability of message data changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Behaviours;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.MessagesModule.MessagesList;
using IPhoneRecovery.MessagesModule.Properties;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.MessagesModule.MessagesButton
{
    /// <summary>
    /// Interaction logic for MessagesButtonView.xaml
    /// </summary>
    public partial class MessagesButtonView : UserControl, IMessagesButtonView
    {
        /// <summary>
        /// Holds the button's selected and enabled state; ActivateView also stores it in
        /// IApplicationCore.SelectedButton, so a later activation can deselect it.
        /// </summary>
        private readonly BaseButtonView baseButtonView;
        private readonly IEventAggregator eventAggregator;
        private IRegionManager regionManager;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IChangeSkinManager changeSkinManager;
        private IServiceLocator serviceLocator;
        private Button button;

        public MessagesButtonView(IEventAggregator eventAggregator,
                                  IApplicationConfigurationLoader applicationConfigurationLoader,
                                  IApplicationSettings applicationSettings,
                                  IChangeSkinManager changeSkinManager,
                                  IRegionManager regionManager, IServiceLocator serviceLocator)
        {
            // Assigned ahead of InitializeComponent so it is already set if
            // MessagesButtonView_OnInitialized, which reads it, runs while the markup loads.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.baseButtonView = new BaseButtonView();

            // Each image is a pack path into this assembly's Resources folder, prefixed by the
            // configured key; with a key of K the active image is
            // "/IPhoneRecovery.MessagesModule;component/Resources/K_messages-active.png".
            String skinKey = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;
            var pictureResourcesPathNormal = "/IPhoneRecovery.MessagesModule;component/Resources/" + skinKey + "_messages-hover-current.png";
            var pictureResourcesPathActive = "/IPhoneRecovery.MessagesModule;component/Resources/" + skinKey + "_messages-active.png";
            var pictureResourcesPathHoverCurrent = "/IPhoneRecovery.MessagesModule;component/Resources/" + skinKey + "_messages-hover-current.png";
            var pictureResourcesPathDisabled = "/IPhoneRecovery.MessagesModule;component/Resources/" + skinKey + "_messages-disabled.png";

            var normalImage = new BitmapImage(new Uri(pictureResourcesPathNormal, UriKind.Relative));
            var activeImage = new BitmapImage(new Uri(pictureResourcesPathActive, UriKind.Relative));
            var currentImage = new BitmapImage(new Uri(pictureResourcesPathHoverCurrent, UriKind.Relative));
            var disabledImage = new BitmapImage(new Uri(pictureResourcesPathDisabled, UriKind.Relative));

            // The language dictionary is set on Resources before FindResource reads the label, so
            // that lookup runs against the dictionary just applied.
            LanguagesManager.SetLanguageDictionary(Resources);
            button = baseButtonView.InitializeButtonImageComponent((string)FindResource("MessagesButtonLabel"),normalImage, activeImage, currentImage, disabledImage, Resources["TransparentImageButton"] as Style);
            MainStackPanel.Children.Add(button);

            // ThreadOption.UIThread makes the handler run on the UI thread, which it needs because
            // it changes controls and regions even when the event is published from another
            // thread.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Subscribe(HomePageItemSelectedChanged, ThreadOption.UIThread);
            button.Click += ButtonOnClick;
        }

        /// <summary>
        /// Matching is by the localized MessagesTitle string, the same value ButtonOnClick
        /// publishes; any other module name deselects this button, but only if it is currently
        /// selected.
        /// </summary>
        private void HomePageItemSelectedChanged(HomePageItemSelectedEvent homePageItemSelectedEvent)
        {
            if (homePageItemSelectedEvent.ModuleName.Equals(Properties.Resources.MessagesTitle))
            {
                ActivateView();
            }
            else
            {
                
                if (baseButtonView.ButtonSelected)
                {
                    baseButtonView.DeSelectButton();

                }
            }
        }

        /// <summary>
        /// Moves the shared selection in IApplicationCore from the previous button to this one,
        /// then shows the messages list.
        /// </summary>
        private void ActivateView()
        {
            IApplicationCore applicationCore = ServiceLocator.Current.GetInstance<IApplicationCore>();
            if (applicationCore.SelectedButton != null)
                applicationCore.SelectedButton.DeSelectButton();

            baseButtonView.SelectButton();
            applicationCore.SelectedButton = baseButtonView;

            // The list view is added to ModulesViewShellRegion under its interface type name only
            // when no view with that name exists, so repeated clicks reuse one registered view;
            // Activate then makes it the active view either way.
            var messagesListRegion = regionManager.Regions["ModulesViewShellRegion"];
            IMessagesListViewModel messagesListViewModel = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();
            IMessagesListView messagesListView = messagesListViewModel.View;
            if (messagesListRegion.GetView(typeof (IMessagesListView).ToString()) == null)
                messagesListRegion.Add(messagesListView, typeof (IMessagesListView).ToString());
            messagesListRegion.Activate(messagesListView);

            // Records the list view and its model as the active ones in the shared core.
            applicationCore.ActivatedListViewModel = messagesListViewModel;
            applicationCore.ActivatedListView = messagesListView;
        }

        /// <summary>
        /// Sends the click through the same path as any other publisher of
        /// HomePageItemSelectedEvent, so ActivateView runs from the subscription in the
        /// constructor.
        /// </summary>
        private void ButtonOnClick(object sender, RoutedEventArgs e)
        {
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Publish(new HomePageItemSelectedEvent() { ModuleName = Properties.Resources.MessagesTitle });
        }

        public IMessagesButtonViewModel Model
        {
            // Returns null when the DataContext is not an IMessagesButtonViewModel.
            get { return DataContext as IMessagesButtonViewModel; }
            set { DataContext = value; }
        }

        private void MessagesButtonView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddModuleButtonResource(MessagesModuleButtonUserControl);
        }

        /// <summary>
        /// The two disable methods differ only in their tooltip text; BaseButtonView is updated as
        /// well, so its own state matches the button.
        /// </summary>
        public void DisableButtonScanningData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("MessagesButtonTooltipScanningMessagesData");
            baseButtonView.DisableButton();
        }

        public void DisableButtonNoData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("MessagesButtonTooltipNoMessagesDataAvailable");
            baseButtonView.DisableButton();
        }

        /// <summary>
        /// Reverses both disable methods and shows the tooltip saying that data is available.
        /// </summary>
        public void EnableButton()
        {
            button.IsEnabled = true;
            button.ToolTip = (string)FindResource("MessagesButtonTooltipMessagesDataAvailable");
            baseButtonView.EnableButton();
        }
    }
}
