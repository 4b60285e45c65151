/*
 * List view contract that adds a settable model, controls for showing and wording the license
 * text, and clearing every check mark.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.WhatsAppModule.WhatsAppList
{
    public interface IWhatsAppListView : IListView
    {
        IWhatsAppListViewModel Model { get; set; }
        /// <summary>
        /// Deleted and existing items each get a displayed count and a total count.
        /// </summary>
        void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting);
        void SetLicenseText(bool isDeletedOnly);
        void SetVisibilityLicenseText(bool isVisible);
        bool IsLicenseTextVisible();
        void UncheckAll();
    }
}
