/*
 * Registers the notes service and the notes button and list views and view models with the Unity
 * container when the composite application initializes this module, so later lookups of these
 * interfaces can be resolved.
 */
using IPhoneRecovery.NotesModule.NotesButton;
using IPhoneRecovery.NotesModule.NotesList;
using IPhoneRecovery.NotesModule.Services;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

namespace IPhoneRecovery.Notesmodule
{
    public class NotesModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;

        public NotesModule(IUnityContainer container, IRegionManager regionManager)
        {
            this.container = container;
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            RegisterViewsAndServices();
        }

        protected void RegisterViewsAndServices()
        {
            // Every registration uses ContainerControlledLifetimeManager, so the container hands
            // out one shared instance per interface; the notes service's counters and the list
            // view model's Notes collection therefore live across scans.
            container.RegisterType<INotesService, NotesService>(new ContainerControlledLifetimeManager());
            container.RegisterType<INotesButtonView, NotesButtonView>(new ContainerControlledLifetimeManager());
            container.RegisterType<INotesButtonViewModel, NotesButtonViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<INotesListView, NotesListView>(new ContainerControlledLifetimeManager());            
            container.RegisterType<INotesListViewModel, NotesListViewModel>(new ContainerControlledLifetimeManager());
        }
    }
}
