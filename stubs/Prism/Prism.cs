/*
 * STAND-IN for Prism (Prism.Core, Prism.Wpf and Prism.DryIoc), which NuGet does not serve here. It
 * has only the members that the project calls: bindable base and delegate command, the event
 * aggregator with PubSubEvent, modules, the container abstraction over the DryIoc stand-in, and a
 * region manager that fills a named ContentControl with a registered view and its view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Container = DryIoc.Container;
using Reuse = DryIoc.Reuse;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        /// <summary>The command can always execute, so this never fires.</summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        /// <summary>
        /// Prism's DelegateCommand throws ArgumentNullException for a null execute delegate, but
        /// this stub accepts null and fails only when Execute is called.
        /// </summary>
        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}

namespace Prism.Events
{
    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Prism's Subscribe returns a SubscriptionToken and by default keeps only a weak reference
        /// to the action. This stub returns nothing, holds every action strongly and offers no way
        /// to unsubscribe.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers)
            {
                _subscribers.Add(action);
            }
        }

        /// <summary>Calls every subscriber on the publisher's thread.</summary>
        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }

            foreach (var subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    _events.Add(typeof(TEventType), existing);
                }

                return (TEventType)existing;
            }
        }
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        T Resolve<T>();
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance<TInterface>(TInterface instance);
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        /// <summary>Registers a view with its view model for navigation, by default under the view's type name.</summary>
        IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }
}

namespace Prism.DryIoc
{
    using Prism.Ioc;
    using Prism.Regions;

    public class DryIocContainerExtension : IContainerExtension
    {
        public Container Instance { get; }

        public DryIocContainerExtension(Container container)
        {
            Instance = container;
            Instance.RegisterInstance<IContainerExtension>(this);
            Instance.RegisterInstance<IContainerProvider>(this);
            Instance.RegisterInstance<IContainerRegistry>(this);
        }

        public T Resolve<T>() => Instance.Resolve<T>();

        public object Resolve(Type type) => Instance.Resolve(type);

        public IContainerRegistry RegisterInstance<TInterface>(TInterface instance)
        {
            Instance.RegisterInstance(instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            Instance.Register<TFrom, TTo>(Reuse.Singleton);
            return this;
        }

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            Instance.Register<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null)
        {
            RegionManager.NavigationTargets[name ?? typeof(TView).Name] = Tuple.Create(typeof(TView), typeof(TViewModel));
            return this;
        }
    }
}

namespace Prism.Modularity
{
    using Prism.Ioc;

    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }
}

namespace Prism.Regions
{
    using Prism.Ioc;

    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source);
    }

    /// <summary>
    /// Regions are ContentControls named by the attached RegionName property. Navigating a region
    /// puts a new instance of the registered view into it, with a new view model as DataContext.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        internal static readonly Dictionary<string, Tuple<Type, Type>> NavigationTargets = new Dictionary<string, Tuple<Type, Type>>();
        private static readonly Dictionary<string, ContentControl> Regions = new Dictionary<string, ContentControl>();

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private readonly IContainerProvider _containerProvider;

        public RegionManager(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
        }

        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);

        private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            Regions[(string)e.NewValue] = (ContentControl)element;
        }

        public void RequestNavigate(string regionName, string source)
        {
            if (!Regions.TryGetValue(regionName, out var region) || !NavigationTargets.TryGetValue(source, out var target))
            {
                throw new InvalidOperationException($"Cannot navigate region '{regionName}' to '{source}'.");
            }

            var view = (FrameworkElement)_containerProvider.Resolve(target.Item1);
            view.DataContext = _containerProvider.Resolve(target.Item2);
            region.Content = view;
        }
    }
}
