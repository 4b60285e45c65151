using System.Windows;

namespace IPhoneRecovery.ApplicationSettings.Common
{
    /// <summary>
    /// Gives every view its texts, read with FindResource. The view texts are merged at index 0
    /// and the main menu texts at index 1, where MainWindow reads its menu labels.
    /// </summary>
    public static class LanguagesManager
    {
        private static ResourceDictionary viewTexts;
        private static ResourceDictionary menuTexts;

        public static void SetLanguageDictionary(ResourceDictionary resources)
        {
            if (viewTexts == null)
            {
                viewTexts = Texts(EnglishViewTexts);
                menuTexts = Texts(EnglishMenuTexts);
            }
            // Views call this again each time they are shown: merge once.
            if (resources.MergedDictionaries.Contains(viewTexts))
                return;
            resources.MergedDictionaries.Insert(0, viewTexts);
            resources.MergedDictionaries.Insert(1, menuTexts);
        }

        private static ResourceDictionary Texts(string[,] pairs)
        {
            var dictionary = new ResourceDictionary();
            for (int i = 0; i < pairs.GetLength(0); i++)
                dictionary.Add(pairs[i, 0], pairs[i, 1]);
            return dictionary;
        }

        private static readonly string[,] EnglishMenuTexts =
        {
            { "MenuItemActivate", "Activate" },
            { "MenuItemUpgrade", "Upgrade" },
            { "MenuItemAbout", "About" },
            { "MenuItemShare", "Share" },
            { "MenuItemPurchase", "Purchase" },
            { "MenuItemHelp", "Help" },
            { "MenuItemFeedback", "Feedback" },
            { "MenuItemUserGuide", "User guide" },
        };

        private static readonly string[,] EnglishViewTexts =
        {
            { "AboutDialogCopyrightText", "Copyright. All rights reserved." },
            { "AboutDialogMainTextPart1", "Recovers deleted and existing data from iPhone, iPad and iPod" },
            { "AboutDialogMainTextPart2", "devices and their iTunes backups." },
            { "AboutDialogPoweredByTitle", "SmartPhone Recovery PRO" },
            { "AboutDialogSubmainTextPart1", "For help and licences" },
            { "AboutDialogSubmainTextPart2", "visit our web sites:" },
            { "AllDeviceSlotsUsedDialogWindowMainTextPart1", "All device slots of your licence are used." },
            { "AllDeviceSlotsUsedDialogWindowMainTextPart2", "This device cannot be added." },
            { "AllDeviceSlotsUsedDialogWindowMainTextPart3", "Buy more device slots to recover its data?" },
            { "AnalysingDeviceControlViewPleaseWaitWeWillScanYourDevicePart1", "Please wait while we scan your device." },
            { "AnalysingDeviceControlViewPleaseWaitWeWillScanYourDevicePart2", "This can take several minutes." },
            { "AnalysingDeviceControlViewTipPleaseNoteThatNotUsingYourDevicePart1", "Tip: please do not use or disconnect" },
            { "AnalysingDeviceControlViewTipPleaseNoteThatNotUsingYourDevicePart2", "your device during the scan." },
            { "BackRecoverFromBackupDialogWindowMainTextPart1", "Go back to recover from an iTunes backup?" },
            { "BackRecoverFromBackupDialogWindowMainTextPart2", "The data shown now will be closed." },
            { "BackRecoverFromDeviceDialogWindowMainTextPart1", "Go back to recover from a device?" },
            { "BackRecoverFromDeviceDialogWindowMainTextPart2", "The data shown now will be closed." },
            { "CalendarsButtonLabel", "Calendars" },
            { "CalendarsButtonTooltipCalendarsDataAvailable", "Calendar data found" },
            { "CalendarsButtonTooltipNoCalendarsDataAvailable", "No calendar data found" },
            { "CalendarsButtonTooltipScanningCalendarsData", "Scanning calendar data..." },
            { "CalendarsListViewExportFailedBoxMessage", "The calendars could not be exported." },
            { "CalendarsListViewExportFailedBoxTitle", "Export failed" },
            { "CalendarsListViewPleaseUpgradeToEnterpriseVersion", "Please upgrade to the Enterprise version to see all items." },
            { "CalendarsListViewPleaseUpgradeToFullVersion", "Please upgrade to the full version to see all items." },
            { "CalendarsListViewShowingXYDeletedItems", "Showing {0} of {1} deleted items." },
            { "CalendarsListViewShowingXYDeletedItemsAndXYExistingItems", "Showing {0} of {1} deleted items and {2} of {3} existing items." },
            { "CallHistoryListViewPleaseUpgradeToEnterpriseVersion", "Please upgrade to the Enterprise version to see all items." },
            { "CallHistoryListViewPleaseUpgradeToFullVersion", "Please upgrade to the full version to see all items." },
            { "CallHistoryListViewShowingXYDeletedItems", "Showing {0} of {1} deleted items." },
            { "CallHistoryListViewShowingXYDeletedItemsAndXYExistingItems", "Showing {0} of {1} deleted items and {2} of {3} existing items." },
            { "ChooseIOSBackupControlViewAlreadyOnListBackupMessageBoxCaption", "Backup already listed" },
            { "ChooseIOSBackupControlViewAlreadyOnListBackupMessageBoxText", "This backup is already on the list." },
            { "ChooseIOSBackupControlViewBrowseDialogFilterText", "iTunes backup files (*.plist;*.mbdb)|*.plist;*.mbdb|All files (*.*)|*.*" },
            { "ChooseIOSBackupControlViewBrowseDialogTitle", "Select a file in the iTunes backup folder" },
            { "ChooseIOSBackupControlViewNoBackupsFoundMainTextPart1", "No iTunes backups were found on this computer." },
            { "ChooseIOSBackupControlViewNoBackupsFoundMainTextPart2", "Use Browse to choose a backup folder." },
            { "ChooseIOSBackupControlViewNotValidBackupMessageBoxCaption", "Not a valid backup" },
            { "ChooseIOSBackupControlViewNotValidBackupMessageBoxText", "The selected folder is not a valid iTunes backup." },
            { "ChooseIOSBackupControlViewWasAddedBackupMessageBoxCaption", "Backup added" },
            { "ChooseIOSBackupControlViewWasAddedBackupMessageBoxText", "The backup was added to the list." },
            { "CommonActivate", "Activate" },
            { "CommonActivated", "Activated" },
            { "CommonActivation", "Activation" },
            { "CommonActivationCode", "Activation code" },
            { "CommonAssign", "Assign" },
            { "CommonCancel", "Cancel" },
            { "CommonError", "Error" },
            { "CommonExportingData", "Exporting data..." },
            { "CommonPleaseEnterActivationCodeBelow", "Please enter your activation code below." },
            { "CommonReActivated", "Reactivation" },
            { "CommonSelectExportFolder", "Select the export folder" },
            { "CommonStatus", "Status" },
            { "CommonTrial", "Trial" },
            { "CommonUnlimited", "Unlimited" },
            { "CommonUpgrade", "Upgrade" },
            { "CommonVersion", "Version" },
            { "ConnectingDeviceTroubleshootingDialogWindowInstallLatestITunesPart1", "Install the latest iTunes," },
            { "ConnectingDeviceTroubleshootingDialogWindowInstallLatestITunesPart2", "then reconnect your device." },
            { "ConnectingDeviceTroubleshootingDialogWindowMainTextTitlePart1", "Your device is not recognised?" },
            { "ConnectingDeviceTroubleshootingDialogWindowMainTextTitlePart2", "Check the cable and unlock the device." },
            { "ContactsButtonLabel", "Contacts" },
            { "ContactsButtonTooltipContactsDataAvailable", "Contacts found" },
            { "ContactsButtonTooltipNoContactsDataAvailable", "No contacts found" },
            { "ContactsButtonTooltipScanningContactsData", "Scanning contacts..." },
            { "ContactsListViewPleaseUpgradeToEnterpriseVersion", "Please upgrade to the Enterprise version to see all items." },
            { "ContactsListViewPleaseUpgradeToFullVersion", "Please upgrade to the full version to see all items." },
            { "ContactsListViewShowingXYDeletedItems", "Showing {0} of {1} deleted items." },
            { "ContactsListViewShowingXYDeletedItemsAndXYExistingItems", "Showing {0} of {1} deleted items and {2} of {3} existing items." },
            { "DeviceConnectedControlViewMainTextPart1", "Your device is connected." },
            { "DeviceConnectedControlViewMainTextPart2", "Click Start to scan it." },
            { "DeviceConnectedControlViewNotEnoughFreeSpaceTextBox", "Not enough free space: {0} is needed on drive {1}." },
            { "DeviceLicenceManagementMainWindowActivationCode", "Activation code" },
            { "DeviceLicenceManagementMainWindowActivationCodeCouldntBeActivatePleaseCheckInternetConnection", "The activation code could not be activated. Please check your internet connection." },
            { "DeviceLicenceManagementMainWindowForgotPassword", "Forgot password" },
            { "DeviceLicenceManagementMainWindowInvalidDNAdllFile", "The licence library is damaged. Please reinstall the program." },
            { "DeviceLicenceManagementMainWindowPasswordSentToYourEmail", "The password was sent to your e-mail address." },
            { "DeviceLicenceManagementMainWindowSoftwareWasUnableToConnectToInternet", "The software was unable to connect to the internet." },
            { "DeviceLicenceManagementMainWindowTrialExpired", "Your trial has expired." },
            { "DeviceLicenceManagementMainWindowXDaysLeft", "{0} days of trial left." },
            { "DeviceSwNotInstalledControlViewInstallLatestITunesPart1", "iTunes is not installed." },
            { "DeviceSwNotInstalledControlViewInstallLatestITunesPart2", "Please install the latest iTunes." },
            { "DiscountDialogWindowGetPercentOff", "Get {0}% off" },
            { "DiscountDialogWindowMainTextPart1", "Wait! Before you go..." },
            { "DiscountDialogWindowMainTextPart2", "We have a special offer for you." },
            { "DiscountDialogWindowMainTextPart3", "Buy the full version now at a discount." },
            { "ExportDialogWindowExportAllDataFromContactsTab", "Export all contacts" },
            { "ExportDialogWindowExportAllDataFromCurrentTab", "Export all data from the current tab" },
            { "ExportToDeviceDeviceIsConnectingTitle", "Device is connecting" },
            { "ExportToDeviceDeviceNotConnectedTitle", "Device not connected" },
            { "FeedbackDialogWindowFrom", "From" },
            { "FeedbackDialogWindowRating", "Rating" },
            { "FeedbackDialogWindowSubject", "Feedback" },
            { "FifthExportToDeviceViewMailBody", "I recovered my iPhone data with SmartPhone Recovery PRO." },
            { "FirstExportToDeviceViewOnceYouHaveInstalledRestorePleaseClickNextPart1", "Once you have installed Restore," },
            { "FirstExportToDeviceViewOnceYouHaveInstalledRestorePleaseClickNextPart2", "please click Next." },
            { "FirstExportToDeviceViewPleaseGoToTheAppStoreOnYourDeviceAndFindRestoreAppPart1", "Please go to the App Store on your device" },
            { "FirstExportToDeviceViewPleaseGoToTheAppStoreOnYourDeviceAndFindRestoreAppPart2", "and find the Restore app" },
            { "FirstExportToDeviceViewPleaseGoToTheAppStoreOnYourDeviceAndFindRestoreAppPart3", " to install it." },
            { "InternetHistoryButtonLabel", "Safari" },
            { "InternetHistoryButtonTooltipInternetHistoryDataAvailable", "Internet history found" },
            { "InternetHistoryButtonTooltipNoInternetHistoryDataAvailable", "No internet history found" },
            { "InternetHistoryButtonTooltipScanningInternetHistoryData", "Scanning internet history..." },
            { "InternetHistoryListViewExportFailedBoxMessage", "The internet history could not be exported." },
            { "InternetHistoryListViewExportFailedBoxTitle", "Export failed" },
            { "InternetHistoryListViewPleaseUpgradeToEnterpriseVersion", "Please upgrade to the Enterprise version to see all items." },
            { "InternetHistoryListViewPleaseUpgradeToFullVersion", "Please upgrade to the full version to see all items." },
            { "InternetHistoryListViewShowingXYDeletedItems", "Showing {0} of {1} deleted items." },
            { "LastAvailableDeviceSlotAboutToUseDialogWindowMainTextPart1", "You are about to use your last device slot." },
            { "LastAvailableDeviceSlotAboutToUseDialogWindowMainTextPart2", "Assign this device to your licence?" },
            { "LastAvailableDeviceSlotAboutToUseDialogWindowMainTextPart3", "Assign this device, or buy more device slots." },
            { "LastAvailableDeviceSlotAboutToUseDialogWindowMainTextPart4", "Assigned devices cannot be changed later." },
            { "MessagesButtonLabel", "Messages" },
            { "MessagesButtonTooltipMessagesDataAvailable", "Messages found" },
            { "MessagesButtonTooltipNoMessagesDataAvailable", "No messages found" },
            { "MessagesButtonTooltipScanningMessagesData", "Scanning messages..." },
            { "NotesButtonLabel", "Notes" },
            { "NotesButtonTooltipNoNotesDataAvailable", "No notes found" },
            { "NotesButtonTooltipNotesDataAvailable", "Notes found" },
            { "NotesButtonTooltipScanningNotesData", "Scanning notes..." },
            { "NotesListViewExportFailedBoxMessage", "The notes could not be exported." },
            { "NotesListViewExportFailedBoxTitle", "Export failed" },
            { "NotesListViewPleaseUpgradeToEnterpriseVersion", "Please upgrade to the Enterprise version to see all items." },
            { "NotesListViewPleaseUpgradeToFullVersion", "Please upgrade to the full version to see all items." },
            { "NotesListViewShowingXYDeletedItems", "Showing {0} of {1} deleted items." },
            { "NotesListViewShowingXYDeletedItemsAndXYExistingItems", "Showing {0} of {1} deleted items and {2} of {3} existing items." },
            { "OneDeviceSlotAboutToUseDialogWindowMainTextPart1", "This device is not assigned to your licence." },
            { "OneDeviceSlotAboutToUseDialogWindowMainTextPart2", "Assign it to see all of its data?" },
            { "OneDeviceSlotAboutToUseDialogWindowMainTextPart3", "{0} device slots will be left." },
            { "PhotosListViewFullSizeNotAllowedBoxText", "Full-size photos are available in the full version. Buy it now?" },
            { "PhotosListViewFullSizeNotAllowedBoxTitle", "Full version needed" },
            { "PhotosListViewPleaseUpgradeToEnterpriseVersion", "Please upgrade to the Enterprise version to see all items." },
            { "PhotosListViewPleaseUpgradeToFullVersion", "Please upgrade to the full version to see all items." },
            { "PhotosListViewShowingXYDeletedItems", "Showing {0} of {1} deleted items." },
            { "PhotosListViewShowingXYDeletedItemsAndXYExistingItems", "Showing {0} of {1} deleted items and {2} of {3} existing items." },
            { "ScanReportDialogWindowBuyButtonDescriptionPart1", "Buy the full version to see all recovered data." },
            { "ScanReportDialogWindowBuyButtonDescriptionPart1ForTrialViewAllData", "The trial shows only part of the data." },
            { "ScanReportDialogWindowBuyButtonDescriptionPart2", "Recover everything now:" },
            { "ScanReportDialogWindowBuyButtonDescriptionPart3", "buy the full version." },
            { "ScanReportDialogWindowBuyButtonLabel", "Buy now" },
            { "ScanReportDialogWindowUpgradeButtonDescriptionPart1", "The free version shows only part of the data." },
            { "ScanReportDialogWindowUpgradeButtonDescriptionPart2", "See everything:" },
            { "ScanReportDialogWindowUpgradeButtonDescriptionPart3", "upgrade to the full version." },
            { "ScanReportDialogWindowUpgradeButtonLabel", "Upgrade" },
            { "SearchTextBoxControlViewSearchText", "Search" },
            { "ShareDialogWindowShareViaEmailMailBody", "Try SmartPhone Recovery PRO to recover deleted iPhone data." },
            { "SoftwareInTrialDialogWindowDeviceNotAssignedPart1", "This device is" },
            { "SoftwareInTrialDialogWindowDeviceNotAssignedPart2", "not assigned" },
            { "SoftwareInTrialDialogWindowDeviceNotAssignedPart3", " to your licence." },
            { "SoftwareInTrialDialogWindowDeviceNotAssignedPleaseAssignDevice", "Please assign the device to export its data." },
            { "SoftwareInTrialDialogWindowDeviceNotAssignedPleasePurchaseEnterprisePart1", "All device slots of your licence are used." },
            { "SoftwareInTrialDialogWindowDeviceNotAssignedPleasePurchaseEnterprisePart2", "Please upgrade to add more devices." },
            { "SoftwareInTrialDialogWindowDeviceNotAssignedYouWillHaveXRemainingLicenses", "You will have {0} device slots left." },
            { "SoftwareInTrialDialogWindowYouAreInTrialModePleasePurchaseFullVersionPart1", "You are using the" },
            { "SoftwareInTrialDialogWindowYouAreInTrialModePleasePurchaseFullVersionPart2", "trial version" },
            { "SoftwareInTrialDialogWindowYouAreInTrialModePleasePurchaseFullVersionPart3", "Please buy or activate the full version to export data." },
            { "ThirdExportToDeviceViewMainTextPart1", "Send the selected data to another device." },
            { "ThirdExportToDeviceViewMainTextPart2", "Connect the device that runs the Restore app" },
            { "ThirdExportToDeviceViewMainTextPart3", "and click Send." },
            { "TrustComputerControlViewMainTextPart1", "Unlock your device and tap Trust" },
            { "TrustComputerControlViewMainTextPart2", "when it asks to trust this computer." },
            { "VideosListViewFullSizeNotAllowedBoxText", "Playing videos is available in the full version. Buy it now?" },
            { "VideosListViewFullSizeNotAllowedBoxTitle", "Full version needed" },
            { "VideosListViewPleaseUpgradeToEnterpriseVersion", "Please upgrade to the Enterprise version to see all items." },
            { "VideosListViewPleaseUpgradeToFullVersion", "Please upgrade to the full version to see all items." },
            { "VideosListViewShowingXYDeletedItems", "Showing {0} of {1} deleted items." },
            { "VideosListViewShowingXYDeletedItemsAndXYExistingItems", "Showing {0} of {1} deleted items and {2} of {3} existing items." },
            { "WhatsAppButtonLabel", "WhatsApp" },
            { "WhatsAppButtonTooltipNoWhatsAppDataAvailable", "No WhatsApp data found" },
            { "WhatsAppButtonTooltipScanningWhatsAppData", "Scanning WhatsApp data..." },
            { "WhatsAppButtonTooltipWhatsAppDataAvailable", "WhatsApp data found" },
        };
    }
}
