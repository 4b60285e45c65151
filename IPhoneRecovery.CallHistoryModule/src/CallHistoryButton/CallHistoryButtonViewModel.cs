/*
 * Links a call-history button view to its view model. The constructor stores the injected view,
 * sets the view's Model back to this instance, and keeps the region manager.
 */
using Microsoft.Practices.Composite.Regions;
using IPhoneRecovery.CallHistoryModule.CalendarsButton;

namespace IPhoneRecovery.CallHistoryModule.CallHistoryButton
{
    public class CallHistoryButtonViewModel : ICallHistoryButtonViewModel
    {
        private readonly IRegionManager regionManager;

        public CallHistoryButtonViewModel(ICallHistoryButtonView view, IRegionManager regionManager)
        {
            View = view;
            View.Model = this;
            this.regionManager = regionManager;
        }

        public ICallHistoryButtonView View { get; set; }
    }
}
