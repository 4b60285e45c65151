/*
 * Runs the licence dialog. At start it checks the stored licence through the DNA library and the
 * EDD utilities, then shows either a retail code page or a trial page, depending on the build
 * type. Every page is a view in one region: ShowPageAccordingToState resolves it from the service
 * locator on first use and re-activates it afterwards. Entered codes go through UpdateLicenseMode,
 * and a Softworkz code stores the product key and code that DNA_Activate, DNA_Reactivate and
 * DNA_SendPassword reuse. A finished activation or the trial choice raises OnUpdateLicenseMode,
 * and IsStartApplicationWindow decides whether closing or cancelling ends the program or hides the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.DeviceManagement.Utils;
using IPhoneRecovery.DeviceManagement.Views;
using IPhoneRecovery.Infrastructure;
using IPhoneRecovery.Infrastructure.Services;
using static IPhoneRecovery.Infrastructure.Updates.SoftwareUpdateService;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;
using System.Windows.Input;

namespace IPhoneRecovery.DeviceManagement 
{
    /// <summary>
    /// Interaction logic for DeviceLicencemanagementMainWindow.xaml
    /// </summary>
    public partial class DeviceLicenceManagementMainWindow : DialogCustomWindow, IDeviceLicenceManagementMainWindow
    {
        public readonly IRegionManager regionManager;
        /// <summary>
        /// Fetched again from the region manager on every ShowPageAccordingToState call, and only
        /// that method reads it.
        /// </summary>
        IRegion contentRegion;
        AppBuildType appBuildType;
        readonly IApplicationSettings applicationSettings;
        readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        readonly IChangeSkinManager changeSkinManager;
        readonly IServiceLocator serviceLocator;
        readonly IAnalyticsApi analyticsApi;

        /// <summary>
        /// Raised with the chosen mode by the ContinueWithTrial and Activated states; with no
        /// handler attached, nothing is reported.
        /// </summary>
        public event LicenseModeHandler OnUpdateLicenseMode;
        /// <summary>
        /// True from construction until the interface Hide runs. While it is true, closing the
        /// window shuts the program down and the cancel states stay inside the dialog instead of
        /// hiding it.
        /// </summary>
        public bool IsStartApplicationWindow { get; set; }
        /// <summary>
        /// Holds four keys read from configuration in a fixed order: single, family, enterprise,
        /// default. CheckProduct tries them in this order and ProcessSoftworkzActivationCode picks
        /// them by index 0 to 3, so adding or reordering keys shifts both.
        /// </summary>
        List<String> productKeys;
        /// <summary>
        /// The key the DNA calls use. It is set either by CheckProduct when a key validates or by
        /// ProcessSoftworkzActivationCode from the code prefix, and stays null until one of them
        /// runs.
        /// </summary>
        String productKey;
        /// <summary>
        /// The last Softworkz code entered, kept so the later password, reactivation and activation
        /// calls send the same code that was queried.
        /// </summary>
        String activationCode;
        /// <summary>
        /// The mode reported by LicenseType and passed to OnUpdateLicenseMode. GetLicenseMode never
        /// writes it; only the activation paths and the trial and cancel states do.
        /// </summary>
        LicenseMode licenseMode;

        public DeviceLicenceManagementMainWindow(IApplicationSettings applicationSettings, IRegionManager regionManager, IChangeSkinManager changeSkinManager, IServiceLocator serviceLocator, IApplicationConfigurationLoader applicationConfigurationLoader, IAnalyticsApi analyticsApi)
        {
            // Assigned before InitializeComponent loads the markup, because
            // DeviceLicenceManagementMainWindow_OnInitialized uses it to register the skin
            // resources.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.regionManager = regionManager;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.serviceLocator = serviceLocator;
            this.analyticsApi = analyticsApi;
            IsStartApplicationWindow = true;
            productKeys = new List<String>();
            productKeys.Add(applicationConfigurationLoader.getApplicationConfiguration().DnaSingleVersion);
            productKeys.Add(applicationConfigurationLoader.getApplicationConfiguration().DnaFamilyVersion);
            productKeys.Add(applicationConfigurationLoader.getApplicationConfiguration().DnaEnterpriseVersion);
            productKeys.Add(applicationConfigurationLoader.getApplicationConfiguration().DnaDefaultVersion);
            // Loads the language strings into this window's resources; every FindResource lookup
            // for message text below depends on these entries.
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        public List<string> ProductKeys
        {
            get
            {
                return productKeys;
            }
        }

        public AppBuildType AppBuildType
        {
            get { return appBuildType; }
            set { this.appBuildType = value; }
        }

        public DateTime InstalledDate { get; set; }

        /// <summary>
        /// Counts whole elapsed days since InstalledDate against a 14-day trial. For example,
        /// installed 10 days and a few hours ago, Days is 10 and the text shows 14 - 10 = 4 days
        /// left. At exactly 14 days it still formats 0 days left; from day 15 on it returns the
        /// expired text.
        /// </summary>
        public String TrialDaysRemainText()
        {
            var difference = DateTime.Now.Subtract(InstalledDate);
            if (difference.Days > 14)
            {
                return (String)FindResource("DeviceLicenceManagementMainWindowTrialExpired");
            }

            return String.Format((String) FindResource("DeviceLicenceManagementMainWindowXDaysLeft"), (14 - (difference.Days )));
        }
        /// <summary>
        /// Uses the same 14-day rule as TrialDaysRemainText, so the two agree: day 14 is still
        /// active and day 15 is expired. An InstalledDate of MinValue always counts as expired.
        /// </summary>
        public bool IsExpired()
        {
            var difference = DateTime.Now.Subtract(InstalledDate);
            if (difference.Days > 14)
            {
                return true;
            }

            return false;
        }

        #region IDeviceLicenceManagementMainWindow Members

        /// <summary>
        /// Returns the mode set by the activation flow or trial choice, not the result of
        /// GetLicenseMode.
        /// </summary>
        public LicenseMode LicenseType
        {
            get { return licenseMode; }
        }

        /// <summary>
        /// Runs the same start-page logic as the Loaded handler, which ignores its arguments, so
        /// passing nulls works. Nothing happens once IsStartApplicationWindow is false.
        /// </summary>
        public void LoadMainPage()
        {
            MainPage_Loaded(null, null);
        }

        /// <summary>
        /// Reads the install date from the licence file whose path comes from configuration. A null
        /// result is turned into MinValue by the caller.
        /// </summary>
        private DateTime? GetInstalledDateFromRegistry()
        {
            String filepath = applicationConfigurationLoader.getApplicationConfiguration().InstalledDateLicenseFile;
            return TrialVersionUtils.ReadOrCreateInstalledDateLicenseFile(filepath);
        }

        /// <summary>
        /// Hides the base method so callers holding the interface still get the modal
        /// Window.ShowDialog result.
        /// </summary>
        public new bool? ShowDialog()
        {
            return ((Window)this).ShowDialog();
        }

        void IDeviceLicenceManagementMainWindow.Hide()
        {
            // The main window hides this one once it has a licence mode: from then on this is no
            // longer the start window, and closing it only hides it.
            IsStartApplicationWindow = false;
            base.Hide();
        }

        #endregion

        /// <summary>
        /// Works out the licence at start without changing any field. If the DNA library fails its
        /// MD5 check, it shows an error and returns None. Otherwise it validates the product keys
        /// and, on success, maps the stored activation code to a mode; it then asks the EDD
        /// utilities for their mode and returns the higher of the two.
        /// </summary>
        public LicenseMode GetLicenseMode()
        {
            // The DNA library needs the CDM path and the language set before CheckProduct
            // validates the keys, so these steps must stay in this order.
            int err = 0;

            //Check that dll have orignal MD5
            if (!Protection.CheckMD5())
            {
                MessageBox.Show((String)this.FindResource("DeviceLicenceManagementMainWindowInvalidDNAdllFile"), (String)this.FindResource("CommonError"), MessageBoxButton.OK, MessageBoxImage.Stop);
                return LicenseMode.None;
            }

            //Set CDM file name
            softworkz.DNA.DNA_SetCDMPathName(GetCDMPathName());

            //Set language
            softworkz.DNA.DNA_SetLanguage((int)softworkz.Localization.English);

            //Validate keys
            err = CheckProduct();

            LicenseMode result = LicenseMode.None;

            //Check starter, Pro and Enterprise licenses
            try
            {
                // The activation code is read only when one of the product keys validated. If
                // reading or mapping it throws, the method returns at once with result still None,
                // and the EDD check is skipped.
                if (err == softworkz.Constants.DNA_OK)
                {
                    var activationCode = softworkz.DNA.DNA_Param("ACTIVATION_CODE");
                    result = LicenseUtils.GetLicenseModeForValidActivationCode(activationCode);
                }
            }
            catch (Exception)
            {
                return result;
            }

            // A local that shadows the field, so the EDD result is only returned and never stored.
            LicenseMode licenseMode = LicenseMode.None;
            //Check project's UAC licenses
            try
            {
                licenseMode = EddActivationUtilsSR.CheckLicense();
                // LicenseMode values compare by their enum order. The DNA result wins only when it
                // ranks strictly higher; on a tie or lower rank, the EDD mode is returned.
                if (result > licenseMode)
                    return result;
            }
            catch (Exception)
            {
            }

            return licenseMode;
        }

        /// <summary>
        /// Places License.cdm in the configured application data folder and logs the full path to
        /// the console.
        /// </summary>
        public String GetCDMPathName()
        {
            String basePath = applicationConfigurationLoader.getApplicationConfiguration().BaseAppDataFolder;
            String outPutPath = System.IO.Path.Combine(basePath,"License.cdm");
            Console.WriteLine("CDM outputPath: " + outPutPath);
            return outPutPath;
        }
        /// <summary>
        /// Only the start window chooses a start page; a window that has already been hidden once
        /// keeps its current page.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsStartApplicationWindow)
            {
                LoadStartPageOnBasisOfAppBuild();
            }
        }

        /// <summary>
        /// Every build but the two CE builds (CERetail, CEDiscounted) offers the free trial: the
        /// Trial builds, the With/Without sync builds and their new versions, and the Client,
        /// Personal and RecoveryForIOS builds.
        /// </summary>
        private bool IsTrialBuild()
        {
            return appBuildType != AppBuildType.CEDiscounted && appBuildType != AppBuildType.CERetail;
        }

        /// <summary>
        /// CE builds always start at retail code entry. Trial builds first load the install date
        /// from the licence file, falling back to MinValue, so the trial page can show days left.
        /// </summary>
        private void LoadStartPageOnBasisOfAppBuild()
        {
            if (appBuildType == AppBuildType.CEDiscounted || appBuildType == AppBuildType.CERetail)
            {
                ShowPageAccordingToState(GuiOperationState.RetailActivationCode);
            }else if (IsTrialBuild())
	        {
                // Every build that is not CE lands here, because IsTrialBuild is exactly the
                // opposite of the test above.
                DateTime? installedDate = GetInstalledDateFromRegistry();
                if (installedDate.HasValue)
                {
                    InstalledDate = installedDate.Value;
                }else
                {
                    // With MinValue, the elapsed days are far above 14, so a missing date shows as
                    // an expired trial.
                    InstalledDate = DateTime.MinValue;
                }
                ShowPageAccordingToState(GuiOperationState.TrialMainLicence);
	        }
        }

        /// <summary>
        /// Tries each product key in list order and stops at the first that DNA_Validate accepts
        /// with 0, storing that key in productKey. Rejected keys are logged with their error text.
        /// If none is accepted, the last key's error code is returned and productKey keeps its old
        /// value. For example, if the single key fails and the family key returns 0, productKey
        /// becomes the family key and 0 is returned.
        /// </summary>
        private int CheckProduct()
        {
            int err = 0;
            //Check activation code if not found continue with trial
            {
                foreach (String pk in productKeys)
                {
                    err = softworkz.DNA.DNA_Validate(pk);
                    if (err == 0)
                    {
                        this.productKey = pk;
                        return err;
                    }
                    Console.Write("CheckProduct::" + softworkz.DNA.DNA_Error(err));
                }
            }
            return err;
        }

        /// <summary>
        /// Central page switch. Each page state shows a view in the dialog's content region, and
        /// most states publish an analytics event named after the state. ContinueWithTrial and
        /// Activated show no page and raise OnUpdateLicenseMode instead, and the cancel states
        /// either hide the window or return to a code entry page.
        /// </summary>
        public void ShowPageAccordingToState(GuiOperationState operationState)
        {
            // The region is looked up by name on each call, so the region manager must already
            // contain it when this runs.
            contentRegion = regionManager.Regions["DeviceLicenceManagementModalDialogContent"];
            switch (operationState)
            {
                case GuiOperationState.RetailActivationCode:
                    {
                        // Views are stored under their interface's type name. The first visit
                        // resolves the view from the service locator and adds it; later visits
                        // re-activate that same entry, so page state is kept between visits.
                        var view = contentRegion.GetView(typeof(IRetailActivationCodeView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<IRetailActivationCodeView>();
                            contentRegion.Add(view, typeof(IRetailActivationCodeView).ToString());
                            contentRegion.Activate(view);
                        }
                        analyticsApi.PublishMessageEvent("RetailActivationCode");
                        break;
                    }
                case GuiOperationState.Activation:
                    {
                        // A window that is no longer the start window may be hidden, so it is made
                        // visible again before the activation page shows.
                        if (!IsStartApplicationWindow)
                        {
                            this.Visibility = System.Windows.Visibility.Visible;
                        }
                        var view = contentRegion.GetView(typeof(IActivationView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<IActivationView>();
                            contentRegion.Add(view, typeof(IActivationView).ToString());
                            contentRegion.Activate(view);
                        }
                        analyticsApi.PublishMessageEvent("Activation");
                        break;
                    }
                case GuiOperationState.TrialMainLicence:
                    {
                        var view = contentRegion.GetView(typeof(ITrialLicenseView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<ITrialLicenseView>();
                            contentRegion.Add(serviceLocator.GetInstance<ITrialLicenseView>(), typeof(ITrialLicenseView).ToString());
                            contentRegion.Activate(view);
                        }
                        analyticsApi.PublishMessageEvent("TrialMainLicence");
                        break;
                    }
                case GuiOperationState.TrialDownloadActivationCode:
                    {
                        var view = contentRegion.GetView(typeof(ITrialActivationCodeView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<ITrialActivationCodeView>();
                            contentRegion.Add(view, typeof(ITrialActivationCodeView).ToString());
                            contentRegion.Activate(view);
                        }
                        analyticsApi.PublishMessageEvent("TrialDownloadActivationCode");
                        break;
                    }
                case GuiOperationState.ContinueWithTrial:
                    {
                        // The free trial runs the program in trial mode for 14 days from the
                        // install date.
                        if (IsExpired())
                        {
                            // An expired trial only shows the expired text; licenseMode, the event
                            // and analytics are left unchanged, and the dialog stays open.
                            MessageBox.Show(TrialDaysRemainText(), (String)this.FindResource("CommonError"), MessageBoxButton.OK, MessageBoxImage.Stop);
                            break;
                        }
                        // The trial choice is passed on through the event; it is the caller that
                        // acts on TrialMode.
                        licenseMode = LicenseMode.TrialMode;
                        if (OnUpdateLicenseMode != null)
                        {
                            OnUpdateLicenseMode(licenseMode);
                            analyticsApi.PublishMessageEvent("ContinueWithTrial");
                        }
                        break;
                    }
                case GuiOperationState.ReActivation:
                    {
                        // Same re-show rule as Activation, for a window hidden after start.
                        if (!IsStartApplicationWindow)
                        {
                            this.Visibility = System.Windows.Visibility.Visible;
                        }
                        var view = contentRegion.GetView(typeof(IReactivationView).ToString());
                        if (view != null)
                        {
                            contentRegion.Activate(view);
                        }
                        else
                        {
                            view = serviceLocator.GetInstance<IReactivationView>();
                            contentRegion.Add(serviceLocator.GetInstance<IReactivationView>(),
                                              typeof(IReactivationView).ToString());
                            contentRegion.Activate(view);
                        }
                        analyticsApi.PublishMessageEvent("ReActivation");
                        break;
                    }
                case GuiOperationState.TrialDownloadActivationCodeCancel:
                    {
                        // Only trial builds go back to the trial page and clear the mode; CE
                        // builds only publish the event.
                        if (IsTrialBuild())
                        {
                            var view = contentRegion.GetView(typeof(ITrialLicenseView).ToString());
                            if (view != null)
                            {
                                contentRegion.Activate(view);
                            }
                            else
                            {
                                view = serviceLocator.GetInstance<ITrialLicenseView>();
                                contentRegion.Add(view, typeof(ITrialLicenseView).ToString());
                                contentRegion.Activate(view);
                            }
                            licenseMode = LicenseMode.None;
                        }
                        analyticsApi.PublishMessageEvent("TrialDownloadActivationCodeCancel");
                        break;
                    }
                case GuiOperationState.Upgrade:
                    {
                        // The upgrade page is only shown for trial builds; CE builds only publish
                        // the event.
                        if (IsTrialBuild())
                        {
                            var view =
                                contentRegion.GetView(typeof (IUpgradeLicenseView).ToString()) as IUpgradeLicenseView;
                            if (view != null)
                            {
                                contentRegion.Activate(view);
                            }
                            else
                            {
                                view = serviceLocator.GetInstance<IUpgradeLicenseView>();
                                contentRegion.Add(view, typeof (IUpgradeLicenseView).ToString());
                                contentRegion.Activate(view);
                            }
                            // Clears the view's last action on every visit, so an upgrade page
                            // shown again starts fresh.
                            view.LastAction = string.Empty;
                            licenseMode = LicenseMode.None;
                        }
                        analyticsApi.PublishMessageEvent("Upgrade");
                        break;
                    }
                case GuiOperationState.ActivationCancel:
                    {
                        // After start, cancelling hides the dialog. At start, it returns to the
                        // code entry page that matches the build: trial code download for trial
                        // builds, retail code for CE builds.
                        if (!IsStartApplicationWindow)
                        {
                            this.Hide();
                        }
                        else
                        {
                            if (IsTrialBuild())
                            {
                                var view = contentRegion.GetView(typeof (ITrialActivationCodeView).ToString());
                                if (view != null)
                                {
                                    contentRegion.Activate(view);
                                }
                                else
                                {
                                    view = serviceLocator.GetInstance<ITrialActivationCodeView>();
                                    contentRegion.Add(view, typeof (ITrialActivationCodeView).ToString());
                                    contentRegion.Activate(view);
                                }
                                licenseMode = LicenseMode.None;
                            }
                            else if (AppBuildType == AppBuildType.CEDiscounted || AppBuildType == AppBuildType.CERetail)
                            {
                                var view = contentRegion.GetView(typeof (IRetailActivationCodeView).ToString());
                                if (view != null)
                                {
                                    contentRegion.Activate(view);
                                }
                                else
                                {
                                    view = serviceLocator.GetInstance<IRetailActivationCodeView>();
                                    contentRegion.Add(view, typeof (IRetailActivationCodeView).ToString());
                                    contentRegion.Activate(view);
                                }
                                licenseMode = LicenseMode.None;
                            }
                        }
                        analyticsApi.PublishMessageEvent("ActivationCancel");
                        break;
                    }
                case GuiOperationState.ReActivationCancel:
                    {
                        // Follows the same rules as ActivationCancel: hide after start, otherwise
                        // go back to the build's code entry page.
                        if (!IsStartApplicationWindow)
                        {
                            this.Hide();
                        }
                        else
                        {
                            if (IsTrialBuild())
                            {
                                var view = contentRegion.GetView(typeof (ITrialActivationCodeView).ToString());
                                if (view != null)
                                {
                                    contentRegion.Activate(view);
                                }
                                else
                                {
                                    view = serviceLocator.GetInstance<ITrialActivationCodeView>();
                                    contentRegion.Add(view, typeof (ITrialActivationCodeView).ToString());
                                    contentRegion.Activate(view);
                                }
                                licenseMode = LicenseMode.None;
                            }
                            else if (AppBuildType == AppBuildType.CEDiscounted || AppBuildType == AppBuildType.CERetail)
                            {
                                var view = contentRegion.GetView(typeof (IRetailActivationCodeView).ToString());
                                if (view != null)
                                {
                                    contentRegion.Activate(view);
                                }
                                else
                                {
                                    view = serviceLocator.GetInstance<IRetailActivationCodeView>();
                                    contentRegion.Add(view, typeof (IRetailActivationCodeView).ToString());
                                    contentRegion.Activate(view);
                                }
                                licenseMode = LicenseMode.None;
                            }
                        }
                        analyticsApi.PublishMessageEvent("ReActivationCancel");
                        break;
                    }
                case GuiOperationState.Activated:
                    {
                        // Passes on whatever licenseMode the activation path stored: set from the
                        // EDD result, or from the code prefix in ProcessSoftworkzActivationCode.
                        if (OnUpdateLicenseMode != null)
                        {
                            OnUpdateLicenseMode(licenseMode);
                        }
                        analyticsApi.PublishMessageEvent("Activated");
                        break;
                    }
            }
        }

        /// <summary>
        /// Entry point for a code typed into a page. Without an internet connection it only shows
        /// an error. Otherwise it routes the code by provider name, which must match Softworkz or
        /// EDD exactly, case included; any other provider does nothing.
        /// </summary>
        public void UpdateLicenseMode(string activationCode, string activationCodeProvider)
        {
            if (InternetHelper.IsInternetAvailable())
            {
                if (activationCodeProvider.Equals("Softworkz"))
                {
                    ProcessSoftworkzActivationCode(activationCode);
                }
                else if (activationCodeProvider.Equals("EDD"))
                {
                    ProcessEddActivationCode(activationCode);
                }
            }
            else
            {
                MessageBox.Show((String)this.FindResource("DeviceLicenceManagementMainWindowSoftwareWasUnableToConnectToInternet"), (String)this.FindResource("DeviceLicenceManagementMainWindowActivationCode"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// An EDD result of None shows an error and leaves the stored mode untouched. Any other
        /// mode is stored and reported through the Activated state.
        /// </summary>
        private void ProcessEddActivationCode(string activationCode)
        {
            var licenseMode = EddActivationUtilsSR.Activate(activationCode);
            if (licenseMode.Equals(LicenseMode.None))
            {
                MessageBox.Show((String)this.FindResource("DeviceLicenceManagementMainWindowActivationCodeCouldntBeActivatePleaseCheckInternetConnection"), (String)this.FindResource("DeviceLicenceManagementMainWindowActivationCode"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            this.licenseMode = licenseMode;
            ShowPageAccordingToState(GuiOperationState.Activated);
        }

        /// <summary>
        /// Guesses the licence from the first three characters, picks the matching product key,
        /// then queries the DNA library to pick the next page. For example, ent-1234 gives
        /// Enterprise mode with productKeys[2]. The key and code stay stored for the later
        /// activate, reactivate and password calls.
        /// </summary>
        private void ProcessSoftworkzActivationCode(string activationCode)
        {
            //Detect license
            switch (activationCode.Length >= 3 ? activationCode.Substring(0, 3) : activationCode)
            {
                // Codes shorter than three characters are compared whole, so they never match a
                // prefix and take the default case.
                case "sin":
                    licenseMode = LicenseMode.GUI_Commercial_SingleUser;
                    this.productKey = productKeys[0];
                    break;
                // The family key keeps the SingleUser mode and differs only in the product key
                // sent to the DNA library.
                case "fam":
                    licenseMode = LicenseMode.GUI_Commercial_SingleUser;
                    this.productKey = productKeys[1];
                    break;
                case "ent":
                    licenseMode = LicenseMode.GUI_Commercial_Enterprise;
                    this.productKey = productKeys[2];
                    break;
                // Any unknown prefix uses the default key with SingleUser mode.
                default:
                    licenseMode = LicenseMode.GUI_Commercial_SingleUser;
                    this.productKey = productKeys[3];
                    break;
            }

            //Validate activationCode
            this.activationCode = activationCode;
            int err = 0;
            // Only three codes lead anywhere: 9 opens the reactivation page, 8 opens the
            // activation page, and 0 finishes as activated. Any other code shows an error and
            // keeps the mode and key set above.
            err = softworkz.DNA.DNA_Query(productKey, activationCode);
            if (err == 9)
            {
                ShowPageAccordingToState(GuiOperationState.ReActivation);
                return;
            }

            if (err == 8)
            {
                ShowPageAccordingToState(GuiOperationState.Activation);
                return;
            }

            if (err == 0)
            {
                ShowPageAccordingToState(GuiOperationState.Activated);
                return;
            }
            MessageBox.Show((String)this.FindResource("DeviceLicenceManagementMainWindowActivationCodeCouldntBeActivatePleaseCheckInternetConnection"), (String)this.FindResource("CommonActivation"), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        #region Softworkz functions

        /// <summary>
        /// Uses the productKey and activationCode stored by ProcessSoftworkzActivationCode, so the
        /// query must run first. On 0 it moves to Activated with the mode chosen from the prefix;
        /// otherwise it shows the library's error text and resets the mode to None.
        /// </summary>
        public void DNA_Activate(String password, String email)
        {
            var err = softworkz.DNA.DNA_Activate(productKey, activationCode, password, email);
            if (err == 0)
            {
                softworkz.DNA.DNA_Param("ACTIVATION_CODE");
                ShowPageAccordingToState(GuiOperationState.Activated);
            }
            else
            {
                MessageBox.Show(softworkz.DNA.DNA_Error(err), (String)this.FindResource("CommonActivation"), MessageBoxButton.OK, MessageBoxImage.Hand);
                licenseMode = LicenseMode.None;
            }

        }

        /// <summary>
        /// Uses the key and code stored by the earlier query, plus the current and new password. A
        /// result of 0 finishes as activated; any other code shows the library's error text and
        /// resets the mode to None.
        /// </summary>
        public void DNA_Reactivate(String password, String new_password)
        {

            var err = softworkz.DNA.DNA_Reactivate(productKey, activationCode, password, new_password);
            String msg = softworkz.DNA.DNA_Error(err);
            if (err == 0)
            {
                MessageBox.Show("Activated", (String)this.FindResource("CommonReActivated"), MessageBoxButton.OK, MessageBoxImage.Information);
                ShowPageAccordingToState(GuiOperationState.Activated);
            }
            else
            {
                MessageBox.Show(msg, (String)this.FindResource("CommonReActivated"), MessageBoxButton.OK, MessageBoxImage.Hand);
                licenseMode = LicenseMode.None;
            }

        }

        /// <summary>
        /// Asks the DNA library to send the password for the stored key and code, then reports
        /// success or the library's error text. The licence mode is not changed either way.
        /// </summary>
        public void DNA_SendPassword()
        {
            var err = softworkz.DNA.DNA_SendPassword(productKey, activationCode);
            String msg = softworkz.DNA.DNA_Error(err);
            if (err == 0)
            {
                MessageBox.Show((String)this.FindResource("DeviceLicenceManagementMainWindowPasswordSentToYourEmail"), (String)this.FindResource("DeviceLicenceManagementMainWindowForgotPassword"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(msg, (String)this.FindResource("DeviceLicenceManagementMainWindowForgotPassword"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }


        }
        #endregion

        /// <summary>
        /// Registers the window with the skin manager so skin changes also reach this dialog.
        /// </summary>
        private void DeviceLicenceManagementMainWindow_OnInitialized(object sender, EventArgs mainWindowEventArgs)
        {
            changeSkinManager.AddSkinResource(this.DeviceLicenseManagementWindow);
        }

        /// <summary>
        /// Closing the start window ends the whole program; after start, a close only hides the
        /// window so it can be shown again.
        /// </summary>
        private void DeviceLicenceManagementMainWindow_OnClosed(object sender, EventArgs e)
        {
            if (this.IsStartApplicationWindow)
            {
                Application.Current.Shutdown();
            }
            else
            {
                this.Hide();
            }
        }
        /// <summary>
        /// The caption close button closes the start window, so its Closed handler ends the
        /// program; a window opened later only hides, as every dialog does.
        /// </summary>
        public override void OnDialogCustomWindowCloseClick(object source, MouseButtonEventArgs args)
        {
            if (this.IsStartApplicationWindow)
                Close();
            else
                base.OnDialogCustomWindowCloseClick(source, args);
        }

        /// <summary>
        /// Clicking the background moves keyboard focus to the main grid, away from whichever input
        /// field had it.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            this.DeviceLicenceManagementMainGrid.Focus();
        }


        /// <summary>
        /// Page and action states accepted by ShowPageAccordingToState. States without a case in
        /// that switch do nothing there.
        /// </summary>
        public enum GuiOperationState
        {
            RetailActivationCode,
            TrialMainLicence,
            TrialDownloadActivationCode,
            TrialDownloadActivationCodeCancel,
            Activation,
            ReActivation,
            ActivationCancel,
            ReActivationCancel,
            Activated,
            ContinueWithTrial,
            Upgrade,
            // Names the other windows use for the pages above.
            FreeTrialSelected = ContinueWithTrial,
            TrialLicense = TrialMainLicence,
            LicenseDetails = TrialMainLicence,
            UpdateToEnterprise = RetailActivationCode,
            ActivatingDeviceDefault = RetailActivationCode,
            UpgradeState = Upgrade,
            LicenseDetailsAndPurchasePage = Upgrade,
            ProductionDeviceSlotLimitationCannotAddDevice = Upgrade
        };

        /// <summary>
        /// Signature of OnUpdateLicenseMode; handlers receive the final mode chosen in this dialog.
        /// </summary>
        public delegate void LicenseModeHandler(LicenseMode mode);
    }
}
