/*
 * Holds a history file's version text and its entries. The entry list starts empty rather than
 * null.
 */
namespace IPhoneRecovery.InternetHistoryModule.Model
{
    using System.Collections.Generic;
    
    public class InternetHistory
    {
        public string WebHistoryFileVersion { get; set; }

        public List<InternetHistoryEntry> InternetHistoryEntries { get; set; }

        public InternetHistory()
        {
            InternetHistoryEntries = new List<InternetHistoryEntry>();
        }
    }    
}
