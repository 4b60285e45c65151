/*
 * Builds the contacts navigation button in code and keeps it in step with which module is
 * selected. The constructor picks image files named after the configured registry subkey, has a
 * BaseButtonView build the image button from them, and adds that button to MainStackPanel. A click
 * does not switch views directly: it publishes a HomePageItemSelectedEvent carrying the contacts
 * title, and the subscription set up here handles it on the UI thread. When the module name
 * matches, ActivateView hands the selection over through IApplicationCore and shows the contacts
 * list view in the shell region. The enable and disable methods change the WPF button and
 * baseButtonView together.
 */
using System;
using System.Windows;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ContactsModule.ContactsList;
using IPhoneRecovery.ContactsModule.Properties;
using IPhoneRecovery.Infrastructure.Behaviours;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Models;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using Button = System.Windows.Controls.Button;

namespace IPhoneRecovery.ContactsModule.ContactsButton {

    /// <summary>
    ///     Interaction logic for ContactsButtonView.xaml
    /// </summary>
    public sealed partial class ContactsButtonView : IContactsButtonView {

        #region Constructor

        /// <summary>
        /// ContactsButtonView_OnInitialized reads this field, and the Initialized event can be
        /// raised while InitializeComponent runs, so the field is assigned before that call.
        /// </summary>
        private readonly IChangeSkinManager changeSkinManager;

        private readonly IServiceLocator serviceLocator;

        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;

        private readonly IApplicationSettings applicationSettings;

        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Holds the selected, enabled and disabled visual state; this instance is the one stored
        /// in IApplicationCore.SelectedButton when the view is activated.
        /// </summary>
        private readonly BaseButtonView baseButtonView;

        private readonly IRegionManager regionManager;

        /// <summary>
        /// The WPF button built by baseButtonView in the constructor; the enable and disable
        /// methods set its IsEnabled and tooltip alongside baseButtonView.
        /// </summary>
        private Button button;

        public ContactsButtonView(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IChangeSkinManager changeSkinManager, IRegionManager regionManager, IServiceLocator serviceLocator) {

            this.changeSkinManager = changeSkinManager;

            InitializeComponent();

            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;

            this.eventAggregator = eventAggregator;

            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;

            this.baseButtonView = new BaseButtonView();

            //Defining paths
            string regKeyName = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;

            // Each path is a component URI into this assembly's Resources folder, prefixed with
            // the registry subkey name; a subkey "X" gives ".../Resources/X_contacts-active.png"
            // for the selected state.
            String strPathToHoverImageButton = "/IPhoneRecovery.ContactsModule;component/Resources/" + regKeyName + "_contacts-hover-current.png";
            String strPathToSelectedImageButton = "/IPhoneRecovery.ContactsModule;component/Resources/" + regKeyName + "_contacts-active.png";
            String strPathToNormalImageButton = "/IPhoneRecovery.ContactsModule;component/Resources/" + regKeyName + "_contacts-hover-current.png";
            String strPathToDisabledImageButton = "/IPhoneRecovery.ContactsModule;component/Resources/" + regKeyName + "_contacts-disabled.png";

            System.Windows.Media.Imaging.BitmapImage uriSourceImageButtonHover = new System.Windows.Media.Imaging.BitmapImage(new Uri(strPathToHoverImageButton, UriKind.Relative));
            System.Windows.Media.Imaging.BitmapImage uriSourceImageButtonSelected = new System.Windows.Media.Imaging.BitmapImage(new Uri(strPathToSelectedImageButton, UriKind.Relative));
            System.Windows.Media.Imaging.BitmapImage uriSourceImageButtonNormal = new System.Windows.Media.Imaging.BitmapImage(new Uri(strPathToNormalImageButton, UriKind.Relative));
            System.Windows.Media.Imaging.BitmapImage uriSourceImageButtonDisabled = new System.Windows.Media.Imaging.BitmapImage(new Uri(strPathToDisabledImageButton, UriKind.Relative));

            // Runs before FindResource below, so the label lookup sees whatever dictionary this
            // call places in this.Resources.
            LanguagesManager.SetLanguageDictionary(this.Resources);

            // FindResource throws if "ContactsButtonLabel" is not found, while the "as Style"
            // lookup yields null when the key is missing or is not a Style.
            button = baseButtonView.InitializeButtonImageComponent((string) FindResource("ContactsButtonLabel"), uriSourceImageButtonHover, uriSourceImageButtonSelected, uriSourceImageButtonNormal, uriSourceImageButtonDisabled, Resources["TransparentImageButton"] as Style);
            MainStackPanel.Children.Add(button);
            button.Click += ButtonOnClick;

            // UIThread delivery lets HomePageItemSelectedChanged change the button even when the
            // event is published from another thread.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Subscribe(HomePageItemSelectedChanged, ThreadOption.UIThread);

        }

        #endregion Constructor

        #region IContactsButtonView Members

        /// <summary>
        /// Backed by DataContext, so the getter returns null when DataContext holds anything other
        /// than an IContactsButtonViewModel.
        /// </summary>
        public IContactsButtonViewModel Model {
            get { return DataContext as IContactsButtonViewModel; }
            set { DataContext = value; }
        }

        #endregion IContactsButtonView Members

        #region Method(s)

        /// <summary>
        /// ButtonOnClick publishes the same localized ContactsTitle, so a click on this button
        /// comes back here and activates the view. Any other module name deselects this button, but
        /// only if it is currently selected.
        /// </summary>
        private void HomePageItemSelectedChanged(HomePageItemSelectedEvent homePageItemSelectedEvent) {
            if (homePageItemSelectedEvent.ModuleName.Equals(Properties.Resources.ContactsTitle)) {
                ActivateView();
            } else {
                //We Deselect this button if the user has pressed on another button.
                if (baseButtonView.ButtonSelected) {
                    baseButtonView.DeSelectButton();
                }
            }
        }

        /// <summary>
        /// Deselecting the previous button comes before selecting this one. If the previous button
        /// is this same baseButtonView, the final state is still selected; in the reverse order a
        /// second click would leave it deselected.
        /// </summary>
        private void ActivateView() {

            IApplicationCore applicationCore = ServiceLocator.Current.GetInstance<IApplicationCore>();

            if (applicationCore.SelectedButton != null) {
                applicationCore.SelectedButton.DeSelectButton();
            }

            baseButtonView.SelectButton();
            applicationCore.SelectedButton = baseButtonView;

            IRegion mainCenterContentRegion = regionManager.Regions["ModulesViewShellRegion"];

            // The view comes from the resolved view model, not a separate lookup, so the region
            // and IApplicationCore get the view paired with that view model.
            IContactsListViewModel contactsListViewModel = ServiceLocator.Current.GetInstance<IContactsListViewModel>();
            IContactsListView contactsListView = contactsListViewModel.View;

            // The view is registered under the interface's type name. Checking first means
            // repeated activations do not add it again, because a region refuses a second view
            // with the same name.
            if (mainCenterContentRegion.GetView(typeof(IContactsListView).ToString()) == null) {
                mainCenterContentRegion.Add(contactsListView, typeof(IContactsListView).ToString());
            }

            // After activation the list view and its view model are recorded as the active pair in
            // IApplicationCore.
            mainCenterContentRegion.Activate(contactsListView);
            applicationCore.ActivatedListViewModel = contactsListViewModel;
            applicationCore.ActivatedListView = contactsListView;

        }

        private void ActivateLicenseRegion() {
        }

        #endregion Method(s)

        #region Event Handler(s)

        /// <summary>
        /// Publishing instead of calling ActivateView means this view and every other subscriber
        /// react through the same handler.
        /// </summary>
        private void ButtonOnClick(object sender, RoutedEventArgs e) {
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Publish(new HomePageItemSelectedEvent() { ModuleName = Properties.Resources.ContactsTitle });
        }

        #endregion Event Handler(s)

        private void ContactsButtonView_OnInitialized(object sender, EventArgs e) {
            // Hands the button's user control to the skin manager so the manager can reach it
            // later.
            changeSkinManager.AddModuleButtonResource(ContactsModuleButtonUserControl);
        }

        /// <summary>
        /// Disabling button with scanning data
        /// </summary>
        public void DisableButtonScanningData() {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("ContactsButtonTooltipScanningContactsData");
            // baseButtonView is disabled too, so its own state matches the WPF button's.
            baseButtonView.DisableButton();
        }

        /// <summary>
        /// Disabling button with NO data
        /// </summary>
        public void DisableButtonNoData() {
            button.IsEnabled = false;
            // The same steps as the scanning case, with a different tooltip key to explain why no
            // contacts can be opened.
            button.ToolTip = (string)FindResource("ContactsButtonTooltipNoContactsDataAvailable");
            baseButtonView.DisableButton();
        }

        /// <summary>
        /// Enabling button
        /// </summary>
        public void EnableButton() {
            button.IsEnabled = true;
            // Reverses both disable methods: the button, its tooltip and baseButtonView all switch
            // back to enabled.
            button.ToolTip = (string)FindResource("ContactsButtonTooltipContactsDataAvailable");
            baseButtonView.EnableButton();
        }

    }

}
