/*
 * The call-history module button. The constructor builds an image button from skin images named
 * after the product, and a click only publishes HomePageItemSelectedEvent with the module's
 * localised title. The subscribed view gets that event on the UI thread: it activates when the
 * title matches and otherwise deselects itself if selected. Activation records this button and the
 * call-history list in IApplicationCore and shows the list in the modules region. The Enable and
 * Disable methods set the button's state and tooltip together.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.CallHistoryModule.CalendarsButton;
using IPhoneRecovery.CallHistoryModule.CalendarsList;
using IPhoneRecovery.Infrastructure.Behaviours;
using IPhoneRecovery.Infrastructure.Events;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IPhoneRecovery.CallHistoryModule.CallHistoryButton
{
    /// <summary>
    /// Interaction logic for CallHistoryButtonView.xaml
    /// </summary>
    public partial class CallHistoryButtonView : ICallHistoryButtonView
    {
        private readonly BaseButtonView baseButtonView;
        private IEventAggregator eventAggregator;
        private IRegionManager regionManager;
        private IChangeSkinManager changeSkinManager;
        private Button button;

        public CallHistoryButtonView(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader, IChangeSkinManager changeSkinManager,
            IRegionManager regionManager)
        {
            // Set before InitializeComponent, whose Initialized handler uses it.
            this.changeSkinManager = changeSkinManager;

            InitializeComponent();

            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.baseButtonView = new BaseButtonView();

            // Read once here, so the images follow the product loaded at construction; e.g.
            // Standard gives Standard_callhistory-active.png.
            string registry = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;

            var selectedImagePath = "/IPhoneRecovery.CallHistoryModule;component/Resources/" + registry + "_callhistory-hover-current.png";
            var clickedImagePath = "/IPhoneRecovery.CallHistoryModule;component/Resources/" + registry + "_callhistory-active.png";
            var disabledImagePath = "/IPhoneRecovery.CallHistoryModule;component/Resources/" + registry + "_callhistory-disabled.png";

            var selectedImageBitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(selectedImagePath, UriKind.Relative));
            var clickedImageBitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(clickedImagePath, UriKind.Relative));
            var disabledImageBitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(disabledImagePath, UriKind.Relative));

            // Comes before the FindResource calls, which read the label and tooltips from these
            // resources.
            LanguagesManager.SetLanguageDictionary(Resources);
            // The selected image is passed twice, also serving as the hover image; as Style gives
            // null if the style key is missing.
            button = this.baseButtonView.InitializeButtonImageComponent(FindResource("CallHistoryButtonLabel").ToString(),
                selectedImageBitmap, clickedImageBitmap, selectedImageBitmap, disabledImageBitmap, Resources["TransparentImageButton"] as Style);
            MainStackPanel.Children.Add(button);
            button.Click += ButtonOnClick;

            // UIThread makes the handler run on the dispatcher even when the event is published
            // from another thread.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Subscribe(HomePageItemSelectedChanged, ThreadOption.UIThread);
        }

        public ICallHistoryButtonViewModel Model
        {
            get { return DataContext as ICallHistoryButtonViewModel; }
            set { DataContext = value; }
        }

        void HomePageItemSelectedChanged(HomePageItemSelectedEvent homePageItemSelectedEvent)
        {
            // Matched by exact string equality with the localised title, so the publisher and this
            // check must use the same resource.
            if (homePageItemSelectedEvent.ModuleName.Equals(Properties.Resources.CallHistoryTitle))
            {
                ActivateView();
            }
            else if (this.baseButtonView.ButtonSelected)
            {
                // Only a selected button is deselected, so selecting another module leaves
                // unselected buttons unchanged.
                this.baseButtonView.DeSelectButton();
            }
        }

        void ActivateView()
        {
            var applicationCore = ServiceLocator.Current.GetInstance<IApplicationCore>();
            // The previous button is deselected first; when it is this button, it is deselected
            // and then selected again.
            if (applicationCore.SelectedButton != null)
            {
                applicationCore.SelectedButton.DeSelectButton();
            }
            this.baseButtonView.SelectButton();
            applicationCore.SelectedButton = this.baseButtonView;

            IRegion workRegion = regionManager.Regions["ModulesViewShellRegion"];

            ICallHistoryListViewModel callHistoryListViewModel = ServiceLocator.Current.GetInstance<ICallHistoryListViewModel>();
            ICallHistoryListView view = callHistoryListViewModel.View;

            // The list view is added once, keyed by its interface's full type name; later
            // activations only activate it.
            if (workRegion.GetView(typeof(ICallHistoryListView).ToString()) == null)
            {
                workRegion.Add(view, typeof(ICallHistoryListView).ToString());
            }
            workRegion.Activate(view);

            // Set after activation, so the core names the list now shown.
            applicationCore.ActivatedListViewModel = callHistoryListViewModel;
            applicationCore.ActivatedListView = view;
        }

        private void ButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Clicking does not activate directly: the published event reaches this view's own
            // handler like any other selection.
            this.eventAggregator.GetEvent<HomePageItemSelectedEvent>().Publish(new HomePageItemSelectedEvent { ModuleName = Properties.Resources.CallHistoryTitle });
        }

        private void CallHistoryButtonView_OnInitialized(object sender, EventArgs e)
        {
            // Merges the TransparentImageButton style; the call does nothing if the control
            // already has it.
            changeSkinManager.AddModuleButtonResource(CallHistoryModuleButtonUserControl);
        }

        public void DisableButtonScanningData()
        {
            button.IsEnabled = false;
            // FindResource throws if the key is missing, and the cast throws if the resource is
            // not a string.
            button.ToolTip = (string)FindResource("CallHistoryButtonTooltipScanningCallHistoryData");
            this.baseButtonView.DisableButton();
        }

        public void DisableButtonNoData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("CallHistoryButtonTooltipNoCallHistoryDataAvailable");
            this.baseButtonView.DisableButton();
        }

        public void EnableButton()
        {
            // Enabling and disabling always set IsEnabled, the tooltip and the base button's state
            // together.
            button.IsEnabled = true;
            button.ToolTip = (string)FindResource("CallHistoryButtonTooltipCallHistoryDataAvailable");
            this.baseButtonView.EnableButton();
        }
    }
}
