/*
 * Registers the device information button and panel, each as a view and view model pair, with
 * Unity when Prism initializes the module.
 */
using IPhoneRecovery.DeviceInfoModule.DeviceInfoButton;
using IPhoneRecovery.DeviceInfoModule.DeviceInfoPanel;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;

namespace IPhoneRecovery.DeviceInfoModule
{
    /// <summary>
    /// A Prism module that registers the device information button and panel with the Unity
    /// container.
    /// </summary>
    public class DeviceInfoModule : IModule
    {
        private readonly IUnityContainer container;

        public DeviceInfoModule(IUnityContainer container)
        {
            this.container = container;
        }

        public void Initialize()
        {
            // ContainerControlledLifetimeManager makes each type a singleton. The view model's
            // constructor therefore binds itself to the same view instance that every other
            // resolve returns.
            container.RegisterType<IDeviceInfoButtonView, DeviceInfoButtonView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDeviceInfoButtonViewModel, DeviceInfoButtonViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDeviceInfoView, DeviceInfoView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDeviceInfoViewModel, DeviceInfoViewModel>(new ContainerControlledLifetimeManager());
        }
    }
}
