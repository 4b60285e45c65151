using IPhoneRecovery.Infrastructure.Services;

namespace IPhoneRecovery.NotesModule.Services
{
    /// <summary>
    /// The recovery module for notes.
    /// </summary>
    public interface INotesService : IRecoveryModule
    {
    }
}
