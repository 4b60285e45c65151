/*
 * Builds the videos module button and keeps its selected state in step with the home page
 * selection event. The constructor loads the button images from paths that begin with the
 * application's registry sub key, has BaseButtonView build the button, and subscribes to
 * HomePageItemSelectedEvent. A click selects nothing by itself: it publishes the event with the
 * videos title, and the handler then either selects this button or, when another module was
 * chosen, deselects it. Selecting deselects the button held by IApplicationCore, shows the videos
 * list view in the shell region and records that list as the active one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DcmiModule.DcmiList;
using IPhoneRecovery.Infrastructure.Behaviours;
using IPhoneRecovery.Infrastructure.Events;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.DcmiModule.DcmiButton
{
    /// <summary>
    /// Interaction logic for VideosButtonView.xaml
    /// </summary>
    public partial class VideosButtonView : UserControl, IVideosButtonView
    {
        private readonly BaseButtonView baseButtonView;
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private readonly IChangeSkinManager changeSkinManager;
        private readonly Button button;

        public VideosButtonView(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader,
            IChangeSkinManager changeSkinManager, IRegionManager regionManager)
        {
            // Set before InitializeComponent, whose Initialized handler uses it.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();

            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            baseButtonView = new BaseButtonView();

            // A pack URI into this assembly; for a sub key X the hover image resolves to
            // "/IPhoneRecovery.DcmiModule;component/Resources/X_videos-hover-current.png".
            string imagePath = "/IPhoneRecovery.DcmiModule;component/Resources/" + applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey + "_videos-";
            var hoverCurrentImage = new BitmapImage(new Uri(imagePath + "hover-current.png", UriKind.Relative));
            var activeImage = new BitmapImage(new Uri(imagePath + "active.png", UriKind.Relative));
            var disabledImage = new BitmapImage(new Uri(imagePath + "disabled.png", UriKind.Relative));

            // Called before the label lookup below, which reads from Resources.
            LanguagesManager.SetLanguageDictionary(Resources);
            // The same hover image is passed as both the first and the third image argument; the
            // Style is null if TransparentImageButton is missing or is not a Style.
            button = baseButtonView.InitializeButtonImageComponent((string)FindResource("VideosButtonLabel"),
                hoverCurrentImage, activeImage, hoverCurrentImage, disabledImage, Resources["TransparentImageButton"] as Style);
            MainStackPanel.Children.Add(button);
            button.Click += ButtonOnClick;

            // ThreadOption.UIThread runs the handler on the UI thread whichever thread publishes,
            // because the handler touches controls and regions.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Subscribe(HomePageItemSelectedChanged, ThreadOption.UIThread);
        }

        public IVideosButtonViewModel Model
        {
            get { return DataContext as IVideosButtonViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Receives every published selection, including the one from this button's own click. The
        /// name is compared exactly against the localized title, and any other name deselects this
        /// button only if it is currently selected.
        /// </summary>
        private void HomePageItemSelectedChanged(HomePageItemSelectedEvent homePageItemSelectedEvent)
        {
            if (homePageItemSelectedEvent.ModuleName.Equals(Properties.Resources.VideosTitle))
            {
                ActivateView();
            }
            else if (baseButtonView.ButtonSelected)
            {
                baseButtonView.DeSelectButton();
            }
        }

        private void ActivateView()
        {
            // The core holds the single selected button. The old one, which can be this button
            // itself, is deselected before this one is selected and stored.
            var applicationCore = ServiceLocator.Current.GetInstance<IApplicationCore>();
            if (applicationCore.SelectedButton != null)
            {
                applicationCore.SelectedButton.DeSelectButton();
            }
            baseButtonView.SelectButton();
            applicationCore.SelectedButton = baseButtonView;

            IRegion workRegion = regionManager.Regions["ModulesViewShellRegion"];
            IVideosListViewModel listViewModel = ServiceLocator.Current.GetInstance<IVideosListViewModel>();
            IVideosListView view = listViewModel.View;
            // The list view is added under its interface type name only the first time. Later
            // selections find it by that name and just activate it, so repeated clicks add no
            // duplicate views.
            if (workRegion.GetView(typeof(IVideosListView).ToString()) == null)
            {
                workRegion.Add(view, typeof(IVideosListView).ToString());
            }
            workRegion.Activate(view);

            applicationCore.ActivatedListViewModel = listViewModel;
            applicationCore.ActivatedListView = view;
        }

        private void ButtonOnClick(object sender, RoutedEventArgs e)
        {
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Publish(new HomePageItemSelectedEvent { ModuleName = Properties.Resources.VideosTitle });
        }

        private void VideosButtonView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddModuleButtonResource(VideosModuleButtonUserControl);
        }

        /// <summary>
        /// Each of the three methods below sets IsEnabled, a tooltip from Resources and the base
        /// view's matching state together. DisableButtonScanningData and DisableButtonNoData differ
        /// only in the tooltip.
        /// </summary>
        public void DisableButtonScanningData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("VideosButtonTooltipScanningVideosData");
            baseButtonView.DisableButton();
        }

        public void DisableButtonNoData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("VideosButtonTooltipNoVideosDataAvailable");
            baseButtonView.DisableButton();
        }

        public void EnableButton()
        {
            button.IsEnabled = true;
            button.ToolTip = (string)FindResource("VideosButtonTooltipVideosDataAvailable");
            baseButtonView.EnableButton();
        }
    }
}
