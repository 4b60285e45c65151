/*
 * Declares the notes button view, which carries a settable notes button view model.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.NotesModule.NotesButton
{
    public interface INotesButtonView : IButtonView
    {
        INotesButtonViewModel Model { get; set; }
    }
}
