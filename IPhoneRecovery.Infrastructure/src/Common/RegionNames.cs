/*
 * String constants used as region names. Each value repeats its field name exactly.
 */
namespace IPhoneRecovery.Infrastructure.Common
{
    public static class RegionNames
    {
        public const string ActionStatusPanelRegion = "ActionStatusPanelRegion";
        public const string MainCenterContentRegion = "MainCenterContentRegion";
        public const string TopContentRegion = "TopContentRegion";
        public const string ModulesSideRegion = "ModulesSideRegion";
        public const string StartPageSideRegion = "StartPageSideRegion";
        public const string CenterSideRegion = "CenterSideRegion";
        public const string ModulesViewShellRegion = "ModulesViewShellRegion";
        public const string ButtonsListBoxRegion = "ButtonsListBoxRegion";
        public const string LicenceContentRegion = "LicenceContentRegion";
        /// <summary>
        /// Some names end in Content or MainWindowContent rather than Region. They are still plain
        /// string keys, used the same way.
        /// </summary>
        public const string DeviceLicenceManagementModalDialogContent = "DeviceLicenceManagementModalDialogContent";
        public const string EncryptedBackupMainWindowContent = "EncryptedBackupMainWindowContent";
        public const string ExportBottomRegion = "ExportBottomRegion";
        public const string SearchRegion = "SearchRegion";
        /// <summary>
        /// Spelling varies between Licence and License across these names. The strings must match
        /// exactly wherever they are used, so keep them as written.
        /// </summary>
        public const string MainPageLicenceRegion = "MainPageLicenceRegion";
        public const string ChooseIOSBackupLicenceRegion = "ChooseIOSBackupLicenceRegion";
        public const string ChooseConnectedDeviceLicenceRegion = "ChooseConnectedDeviceLicenceRegion";
        /// <summary>
        /// One license region per module view, from home page through internet history.
        /// </summary>
        public const string HomePageLicenseRegion = "HomePageLicenseRegion";
        public const string MessagesLicenseRegion = "MessagesLicenseRegion";
        public const string CallHistoryLicenseRegion = "CallHistoryLicenseRegion";
        public const string CalendarsLicenseRegion = "CalendarsLicenseRegion";
        public const string ContactsLicenseRegion = "ContactsLicenseRegion";
        public const string NotesLicenseRegion = "NotesLicenseRegion";
        public const string WhatsAppLicenseRegion = "WhatsAppLicenseRegion";
        public const string AppsLicenseRegion = "AppsLicenseRegion";
        public const string DictionaryLicenseRegion = "DictionaryLicenseRegion";
        public const string InternetHistoryLicenseRegion = "InternetHistoryLicenseRegion";
        public const string ExportToDeviceMainWindowContent = "ExportToDeviceMainWindowContent";
    }
}
