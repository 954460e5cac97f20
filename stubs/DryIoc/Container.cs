/*
 * STAND-IN for the DryIoc container, which NuGet does not serve here. It has only what the project
 * calls: registration of a service with its implementation and reuse, registration of an instance,
 * and resolution with constructor injection. Registrations are still accepted after something was
 * resolved, and a later registration of a service replaces the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DryIoc
{
    public interface IReuse
    {
    }

    public static class Reuse
    {
        private sealed class ReuseKind : IReuse
        {
        }

        public static readonly IReuse Transient = new ReuseKind();
        public static readonly IReuse Singleton = new ReuseKind();
        /// <summary>No scopes are opened here, so it acts as Singleton.</summary>
        public static readonly IReuse ScopedOrSingleton = Singleton;
    }

    public class Container
    {
        private sealed class Registration
        {
            public Type Implementation;
            public IReuse Reuse;
            public object Instance;
        }

        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
        private readonly object _lock = new object();

        public void Register<TService, TImplementation>(IReuse reuse = null) where TImplementation : TService
        {
            Register(typeof(TService), typeof(TImplementation), reuse);
        }

        public void Register(Type serviceType, Type implementationType, IReuse reuse = null)
        {
            lock (_lock)
            {
                _registrations[serviceType] = new Registration { Implementation = implementationType, Reuse = reuse ?? DryIoc.Reuse.Transient };
            }
        }

        public void RegisterInstance<TService>(TService instance)
        {
            lock (_lock)
            {
                _registrations[typeof(TService)] = new Registration { Implementation = instance.GetType(), Reuse = DryIoc.Reuse.Singleton, Instance = instance };
            }
        }

        public bool IsRegistered(Type serviceType)
        {
            lock (_lock)
            {
                return _registrations.ContainsKey(serviceType);
            }
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type serviceType)
        {
            lock (_lock)
            {
                return Resolve(serviceType, new Stack<Type>());
            }
        }

        private object Resolve(Type serviceType, Stack<Type> path)
        {
            if (!_registrations.TryGetValue(serviceType, out var registration))
            {
                if (serviceType.IsAbstract || serviceType.IsInterface)
                {
                    throw new InvalidOperationException($"Unable to resolve '{serviceType}': it is not registered.");
                }

                // A concrete type that is not registered is created each time it is asked for.
                registration = new Registration { Implementation = serviceType, Reuse = DryIoc.Reuse.Transient };
            }

            if (registration.Instance != null)
            {
                return registration.Instance;
            }

            if (path.Contains(serviceType))
            {
                throw new InvalidOperationException($"Recursive dependency of '{serviceType}'.");
            }

            path.Push(serviceType);
            var constructor = registration.Implementation.GetConstructors().OrderByDescending(x => x.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(x => Resolve(x.ParameterType, path)).ToArray();
            var instance = constructor.Invoke(arguments);
            path.Pop();

            if (registration.Reuse == DryIoc.Reuse.Singleton)
            {
                registration.Instance = instance;
            }

            return instance;
        }
    }
}
