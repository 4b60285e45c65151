/*
 * Prism module whose Initialize registers the Dcmi service and the photo and video button and list
 * views with their view models in the Unity container. Every registration uses
 * ContainerControlledLifetimeManager, so each interface resolves to one shared instance for the
 * container's lifetime.
 */
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using IPhoneRecovery.DcmiModule.DcmiButton;
using IPhoneRecovery.DcmiModule.DcmiList;
using IPhoneRecovery.DcmiModule.Services;
using IPhoneRecovery.Infrastructure.Controls;
using IPhoneRecovery.Infrastructure.Services;

namespace IPhoneRecovery.DcmiModule
{
    public class DcmiModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;

        public DcmiModule(IUnityContainer container, IRegionManager regionManager)
        {
            this.container = container;
            this.regionManager = regionManager;
        }

        #region IModule Members

        /// <summary>
        /// Only registers types; no view is added to a region here.
        /// </summary>
        public void Initialize()
        {
            RegisterViewsAndServices();
        }

        #endregion

        protected void RegisterViewsAndServices()
        {
            // One DcmiService instance serves every resolve of IDcmiService from this container.
            container.RegisterType<IDcmiService, DcmiService>(new ContainerControlledLifetimeManager());

            container.RegisterType<IPhotosButtonView, PhotosButtonView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IPhotosButtonViewModel, PhotosButtonViewModel>(new ContainerControlledLifetimeManager());
            // Because the list views are singletons, resolving IPhotosListView twice yields the
            // same control, and a WPF element can have only one parent at a time.
            container.RegisterType<IPhotosListView, PhotosListView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IPhotosListViewModel, PhotosListViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVideosButtonView, VideosButtonView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVideosButtonViewModel, VideosButtonViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVideosListView, VideosListView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVideosListViewModel, VideosListViewModel>(new ContainerControlledLifetimeManager());



        }
    }
}
