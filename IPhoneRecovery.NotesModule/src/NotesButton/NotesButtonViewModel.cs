using Microsoft.Practices.Composite.Regions;

namespace IPhoneRecovery.NotesModule.NotesButton
{
    /// <summary>
    /// View model behind the notes button; it only ties itself to the view.
    /// </summary>
    public class NotesButtonViewModel : INotesButtonViewModel
    {
        private readonly IRegionManager regionManager;

        public NotesButtonViewModel(INotesButtonView view, IRegionManager regionManager)
        {
            this.View = view;
            this.View.Model = this;
            this.regionManager = regionManager;
        }

        public INotesButtonView View { get; set; }
    }
}
