/*
 * Two constant tables. One holds module name strings, each equal to its field name. The other
 * holds module order indexes, stored as strings.
 */
namespace IPhoneRecovery.Infrastructure.Modules
{
    public static class WellKnownModuleNames
    {
        public const string DeviceInfoModule = "DeviceInfoModule";
        public const string MessagesModule = "MessagesModule";
        public const string ContactsModule = "ContactsModule";
        public const string DcmiModule = "DcmiModule";
        public const string AppsModule = "AppsModule";
        public const string CallHistoryModule = "CallHistoryModule";
        public const string NotesModule = "NotesModule";
        public const string CalendarsModule = "CalendarsModule";
        public const string InternetHistoryModule = "InternetHistoryModule";
        public const string WhatsAppModule = "WhatsAppModule";
        public const string SkypeModule = "SkypeModule";
    }
    /// <summary>
    /// Every value has three digits, so sorting the strings gives the same order as sorting the
    /// numbers. Ascending, the order runs Contacts 100, Messages 200, CallHistory 300, Calendars
    /// 400, Notes 500, InternetHistory 600, Dcmi 800, Apps 900, Dictionary 910, WhatsApp 925, Skype
    /// 930, DeviceInfo 935, Dashboard 940.
    /// </summary>
    public static class WellKnownModuleOrderIndexes
    {
        /// <summary>
        /// Dashboard and Dictionary have order indexes here but no entry in WellKnownModuleNames.
        /// </summary>
        public const string DashboardModuleOrderIndex = "940";
        public const string DeviceInfoModuleOrderIndex = "935";
        public const string MessagesModuleOrderIndex = "200";
        public const string ContactsModuleOrderIndex = "100";
        public const string DcmiModuleOrderIndex = "800";
        public const string AppsModuleOrderIndex = "900";
        public const string CallHistoryModuleOrderIndex = "300";
        public const string NotesModuleOrderIndex = "500";
        public const string CalendarsModuleOrderIndex = "400";
        public const string DictionaryModuleOrderIndex = "910";
        public const string InternetHistoryModuleOrderIndex = "600";
        public const string WhatsAppModuleOrderIndex = "925";
        public const string SkypeModuleOrderIndex = "930";
    }
}
