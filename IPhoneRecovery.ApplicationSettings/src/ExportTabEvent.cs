using System;
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.ApplicationSettings
{
    /// <summary>
    /// What the export dialog asks a list view to export, and where.
    /// </summary>
    public class ExportTabEvent
    {
        public ExportType ExportType { get; set; }

        /// <summary>The list view type of the tab being exported.</summary>
        public Type TabItemType { get; set; }

        public string ExportDirectoryFullName { get; set; }

        /// <summary>Open the Excel file once it is written.</summary>
        public bool OpenExcel { get; set; }

        /// <summary>Export only the ticked records.</summary>
        public bool OnlyTicked { get; set; }
    }
}
