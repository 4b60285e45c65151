/*
 * Exports a list view's data as an ExportTabEvent describes.
 */
using System.ComponentModel;

namespace IPhoneRecovery.ApplicationSettings.Common
{
    public interface IListView
    {
        void Export(ExportTabEvent exportTabEvent, ref BackgroundWorker worker);
    }
}
