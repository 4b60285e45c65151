/*
 * Contract for a notes button view model that exposes its view.
 */
namespace IPhoneRecovery.NotesModule.NotesButton
{
    public interface INotesButtonViewModel {
        INotesButtonView View { get; }
    }
}
