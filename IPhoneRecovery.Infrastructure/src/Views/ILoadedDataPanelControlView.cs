/*
 * Links to its model and declares a RegreshToogle call that takes no arguments.
 */
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface ILoadedDataPanelControlView
    {
        ILoadedDataPanelControlViewModel Model { get; set; }
        void RegreshToogle();
    }
}
