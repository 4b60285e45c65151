/*
 * The photos module button. It builds an image button from three skin images whose names start
 * with the product name, and its click publishes HomePageItemSelectedEvent with the localised
 * photos title instead of acting itself. Each such event is handled here on the UI thread. A
 * matching title selects this button and shows the photos list in the modules region, recording
 * both in IApplicationCore; any other title deselects the button if it was selected. The Enable
 * and Disable methods set state and tooltip together.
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
    /// Interaction logic for PhotosButtonView.xaml
    /// </summary>
    public partial class PhotosButtonView : UserControl, IPhotosButtonView
    {
        private readonly BaseButtonView baseButtonView;
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private readonly IChangeSkinManager changeSkinManager;
        private readonly Button button;

        public PhotosButtonView(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader,
            IChangeSkinManager changeSkinManager, IRegionManager regionManager)
        {
            // Set before InitializeComponent, whose Initialized handler uses it.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();

            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            baseButtonView = new BaseButtonView();

            // The prefix is followed by a state suffix; e.g. Standard gives
            // Standard_photos-hover-current.png, Standard_photos-active.png and
            // Standard_photos-disabled.png.
            string imagePath = "/IPhoneRecovery.DcmiModule;component/Resources/" + applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey + "_photos-";
            var hoverCurrentImage = new BitmapImage(new Uri(imagePath + "hover-current.png", UriKind.Relative));
            var activeImage = new BitmapImage(new Uri(imagePath + "active.png", UriKind.Relative));
            var disabledImage = new BitmapImage(new Uri(imagePath + "disabled.png", UriKind.Relative));

            LanguagesManager.SetLanguageDictionary(Resources);
            // hoverCurrentImage fills both the first and the third image argument; the style is
            // null when its key is absent.
            button = baseButtonView.InitializeButtonImageComponent((string)FindResource("PhotosButtonLabel"),
                hoverCurrentImage, activeImage, hoverCurrentImage, disabledImage, Resources["TransparentImageButton"] as Style);
            MainStackPanel.Children.Add(button);
            button.Click += ButtonOnClick;

            // Subscribed once, in the constructor, and delivered on the UI thread, so ActivateView
            // can touch the region and controls.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Subscribe(HomePageItemSelectedChanged, ThreadOption.UIThread);
        }

        public IPhotosButtonViewModel Model
        {
            get { return DataContext as IPhotosButtonViewModel; }
            set { DataContext = value; }
        }

        private void HomePageItemSelectedChanged(HomePageItemSelectedEvent homePageItemSelectedEvent)
        {
            // Exact, case-sensitive string comparison with the localised title.
            if (homePageItemSelectedEvent.ModuleName.Equals(Properties.Resources.PhotosTitle))
            {
                ActivateView();
            }
            else if (baseButtonView.ButtonSelected)
            {
                baseButtonView.DeSelectButton();
            }
        }

        public void ActivateView()
        {
            var applicationCore = ServiceLocator.Current.GetInstance<IApplicationCore>();
            if (applicationCore.SelectedButton != null)
            {
                // The core's previous button is cleared before this one is selected, even when the
                // previous one is this button.
                applicationCore.SelectedButton.DeSelectButton();
            }
            baseButtonView.SelectButton();
            applicationCore.SelectedButton = baseButtonView;

            IRegion workRegion = regionManager.Regions["ModulesViewShellRegion"];
            IPhotosListViewModel listViewModel = ServiceLocator.Current.GetInstance<IPhotosListViewModel>();
            IPhotosListView view = listViewModel.View;
            // Keyed by the interface's full type name, so the view enters the region on first
            // activation only.
            if (workRegion.GetView(typeof(IPhotosListView).ToString()) == null)
            {
                workRegion.Add(view, typeof(IPhotosListView).ToString());
            }
            workRegion.Activate(view);

            // Updated last, after the region shows the view.
            applicationCore.ActivatedListViewModel = listViewModel;
            applicationCore.ActivatedListView = view;
        }

        private void ButtonOnClick(object sender, RoutedEventArgs e)
        {
            // The click goes through the event, so clicking and any published selection take the
            // same path.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Publish(new HomePageItemSelectedEvent { ModuleName = Properties.Resources.PhotosTitle });
        }

        private void PhotosButtonView_OnInitialized(object sender, EventArgs e)
        {
            // Merges the TransparentImageButton style unless the control already holds it.
            changeSkinManager.AddModuleButtonResource(PhotosModuleButtonUserControl);
        }

        public void DisableButtonScanningData()
        {
            button.IsEnabled = false;
            // Both disable methods turn the button off and differ only in the tooltip key.
            button.ToolTip = (string)FindResource("PhotosButtonTooltipScanningPhotosData");
            baseButtonView.DisableButton();
        }

        public void DisableButtonNoData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("PhotosButtonTooltipNoPhotosDataAvailable");
            baseButtonView.DisableButton();
        }

        public void EnableButton()
        {
            // Enables the control and the base button's state, with the data-available tooltip.
            button.IsEnabled = true;
            button.ToolTip = (string)FindResource("PhotosButtonTooltipPhotosDataAvailable");
            baseButtonView.EnableButton();
        }
    }
}
