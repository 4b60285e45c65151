/*
 * Pairs the contacts button view with this view model: the constructor stores the view, points the
 * view's Model back at this instance, and keeps the region manager.
 */
using Microsoft.Practices.Composite.Events;
using  IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Regions;

namespace IPhoneRecovery.ContactsModule.ContactsButton
{
    public class ContactsButtonViewModel : IContactsButtonViewModel
    {
        private readonly IRegionManager regionManager;
        public ContactsButtonViewModel(IContactsButtonView view, IRegionManager regionManager)
        {

            View = view;
            View.Model = this;

            this.regionManager = regionManager;
        }

        public IContactsButtonView View { get; set; }

    }
}
