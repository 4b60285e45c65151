/*
 * Contacts button view contract: IButtonView plus a Model that ContactsButtonView keeps in
 * DataContext.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.ContactsModule.ContactsButton
{
    /// <summary>
    /// Interface for ContactsButtonView.
    /// </summary>
    public interface IContactsButtonView : IButtonView
    {
        IContactsButtonViewModel Model { get; set; }
    }
}
