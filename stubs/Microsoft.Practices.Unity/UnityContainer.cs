// Stand-in for Unity 1.2 (Microsoft.Practices.Unity): a facade over the Unity 5.11.10 container.
using System;
using System.Collections.Generic;
using Unity;
using InnerContainer = Unity.UnityContainer;
using InnerLifetimeManager = Unity.Lifetime.ITypeLifetimeManager;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer
    {
        IUnityContainer RegisterType<TFrom, TTo>(LifetimeManager lifetimeManager) where TTo : TFrom;

        IUnityContainer RegisterInstance<TInterface>(TInterface instance);

        T Resolve<T>();

        object Resolve(Type type);

        IEnumerable<T> ResolveAll<T>();
    }

    public abstract class LifetimeManager
    {
        internal abstract InnerLifetimeManager CreateInner();
    }

    /// <summary>One instance per registration, created on first resolve.</summary>
    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        internal override InnerLifetimeManager CreateInner()
        {
            return new global::Unity.Lifetime.ContainerControlledLifetimeManager();
        }
    }

    public class UnityContainer : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer inner = new InnerContainer();

        public UnityContainer()
        {
            inner.RegisterInstance<IUnityContainer>(this);
        }

        /// <summary>
        /// As in Unity 1.2 the lifetime belongs to the concrete type: TFrom maps onto TTo's own
        /// registration, so resolving either gives the same singleton. Registering again replaces.
        /// </summary>
        public IUnityContainer RegisterType<TFrom, TTo>(LifetimeManager lifetimeManager) where TTo : TFrom
        {
            inner.RegisterType<TTo>(lifetimeManager.CreateInner());
            inner.RegisterType<TFrom, TTo>();
            return this;
        }

        public IUnityContainer RegisterInstance<TInterface>(TInterface instance)
        {
            inner.RegisterInstance(instance);
            return this;
        }

        public T Resolve<T>()
        {
            return inner.Resolve<T>();
        }

        public object Resolve(Type type)
        {
            return inner.Resolve(type);
        }

        /// <summary>Named registrations only, as in Unity.</summary>
        public IEnumerable<T> ResolveAll<T>()
        {
            return inner.ResolveAll<T>();
        }
    }
}
