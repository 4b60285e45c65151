/*
 * Parses the sync settings section of backup metadata. It reads a calendar day limit, two arrays
 * of nested dictionaries, and two strings. Each nested element is parsed by its own plist class.
 */
using System.Collections;
using System.Runtime.Serialization.Plists;

namespace IPhoneRecovery.Models.ITunesBackups
{
    public class SyncSettings : IPlistSerializable
    {
        public int CalendarDayLimit { get; set; }
        public SyncCalendarsPlist[] SyncCalendarsPlists { get; set; }
        public DataClassInfosPlist[] DataClassInfosPlists { get; set; }
        public string NewRecordCalendarName { get; set; }
        public string ItunesUserId { get; set; }

        public void FromPlistDictionary(IDictionary plist)
        {
            // Unlike InfoPList, every key here is read without a presence check. All five keys
            // must exist with the expected types, or the cast fails.
            CalendarDayLimit = (int)plist["Calendar Day Limit"];


            //"Calendars Collections"
            IDictionary[] syncCalendars = (IDictionary[])plist["Calendars Collections"];
            // The result array has the same length as the source, and element i is parsed from
            // dictionary i, so order is preserved; an empty source gives an empty array.
            SyncCalendarsPlists = new SyncCalendarsPlist[syncCalendars.Length];
            for (int i = 0; i < syncCalendars.Length; i++)
            {
                SyncCalendarsPlist singleSyncCalendars = new SyncCalendarsPlist();
                singleSyncCalendars.FromPlistDictionary(syncCalendars[i]);
                SyncCalendarsPlists[i] = singleSyncCalendars;
            }

            //"Data Class Info"
            IDictionary[] dataClassInfosK = (IDictionary[])plist["Data Class Info"];
            // The same pattern as above: "Data Class Info" must be an IDictionary array, and each
            // element becomes one DataClassInfosPlist at the same index.
            DataClassInfosPlists = new DataClassInfosPlist[dataClassInfosK.Length];
            for (int i = 0; i < dataClassInfosK.Length; i++)
            {
                DataClassInfosPlist singleDataClassInfos = new DataClassInfosPlist();
                singleDataClassInfos.FromPlistDictionary(dataClassInfosK[i]);
                DataClassInfosPlists[i] = singleDataClassInfos;
            }

            NewRecordCalendarName = (string)plist["New Record Calendar Name"];
            ItunesUserId = (string)plist["iTunes User ID"];
        }

        /// <summary>
        /// Serialization back to a dictionary is not supported; this always throws.
        /// </summary>
        public IDictionary ToPlistDictionary()
        {
            throw new System.NotImplementedException();
        }
    }
}
