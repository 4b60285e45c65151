/*
 * List view model contract that exposes its view read-only, the trial message text and visibility,
 * a wallpaper path and the conversation contacts.
 */
using System.Collections.ObjectModel;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Models;

namespace IPhoneRecovery.WhatsAppModule.WhatsAppList
{
    public interface IWhatsAppListViewModel : IListViewModel
    {
        IWhatsAppListView View { get; }
        string TrialMessageText { get; set; }
        bool TrialMessageGridVisibility { get; set; }
        /// <summary>
        /// An ObservableCollection raises change notifications when items are added or removed, so
        /// bound lists update.
        /// </summary>
        ObservableCollection<WhatsAppContact> ConversationContacts { get; set; }
        WhatsAppContact SelectedConversationContact { get; set; }
        string WallpaperPath { get; set; }
    }
}
