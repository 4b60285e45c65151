/*
 * Contacts button view model contract, exposing only its read-only paired view.
 */
namespace IPhoneRecovery.ContactsModule.ContactsButton
{
    public interface IContactsButtonViewModel
    {
        IContactsButtonView View { get; }
    }
}
