// Stand-in for Prism (MVVM framework): the container (registrations handed on to
// Microsoft.Extensions.DependencyInjection), the page registry and the view-model lookup.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    /// <summary>
    /// Takes the registrations of the app and of the platform.
    /// </summary>
    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterInstance<T>(T instance);

        /// <summary>
        /// Makes the page reachable by its class name; its view model is found by convention.
        /// </summary>
        IContainerRegistry RegisterForNavigation<TView>() where TView : Page;

        /// <summary>
        /// Makes the page reachable by its class name with the given view model.
        /// </summary>
        IContainerRegistry RegisterForNavigation<TView, TViewModel>() where TView : Page where TViewModel : class;
    }

    /// <summary>
    /// The container of the running PrismApplication (used by ViewModelLocator in XAML).
    /// </summary>
    internal static class ContainerLocator
    {
        public static PrismContainer Current { get; set; }
    }

    /// <summary>
    /// Collects the registrations and builds the ServiceProvider when something is first resolved.
    /// </summary>
    internal sealed class PrismContainer : IContainerRegistry
    {
        readonly IServiceCollection _services = new ServiceCollection();
        readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();
        readonly Dictionary<Type, Type> _viewModels = new Dictionary<Type, Type>();
        readonly ConcurrentDictionary<Type, Type> _conventionCache = new ConcurrentDictionary<Type, Type>();
        readonly object _lock = new object();
        ServiceProvider _provider;

        IServiceProvider Provider
        {
            get
            {
                lock (_lock)
                {
                    return _provider ?? (_provider = _services.BuildServiceProvider());
                }
            }
        }

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom => Add(ServiceDescriptor.Transient(typeof(TFrom), typeof(TTo)));

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom => Add(ServiceDescriptor.Singleton(typeof(TFrom), typeof(TTo)));

        public IContainerRegistry RegisterInstance<T>(T instance) => Add(ServiceDescriptor.Singleton(typeof(T), instance));

        internal IContainerRegistry RegisterFactory<T>(Func<IServiceProvider, object> factory) => Add(ServiceDescriptor.Transient(typeof(T), factory));

        public IContainerRegistry RegisterForNavigation<TView>() where TView : Page
        {
            lock (_lock)
            {
                _pages[typeof(TView).Name] = typeof(TView);
            }
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>() where TView : Page where TViewModel : class
        {
            lock (_lock)
            {
                _viewModels[typeof(TView)] = typeof(TViewModel);
            }
            return RegisterForNavigation<TView>();
        }

        IContainerRegistry Add(ServiceDescriptor descriptor)
        {
            lock (_lock)
            {
                if (_provider != null)
                {
                    throw new InvalidOperationException($"Cannot register {descriptor.ServiceType} after the container was first used.");
                }
                _services.Add(descriptor);
            }
            return this;
        }

        /// <summary>
        /// Creates the page registered under the name, with its view model (autowired unless its XAML did it).
        /// </summary>
        internal Page CreatePage(string name)
        {
            Type type;
            lock (_lock)
            {
                _pages.TryGetValue(name, out type);
            }
            if (type == null)
            {
                throw new KeyNotFoundException($"No page is registered for navigation under the name '{name}'.");
            }
            var page = (Page)ActivatorUtilities.CreateInstance(Provider, type);
            if (!ViewModelLocator.GetAutowireViewModel(page))
            {
                ViewModelLocator.SetAutowireViewModel(page, true);
            }
            return page;
        }

        /// <summary>
        /// Gives the page its view model (explicit pair, else convention), with an INavigationService for
        /// the page. Does nothing when there is no view model.
        /// </summary>
        internal void Autowire(Element view)
        {
            var viewModelType = GetViewModelType(view.GetType());
            if (viewModelType == null)
            {
                return;
            }
            var navigation = new PageNavigationService(this, view);
            var takesNavigation = viewModelType.GetConstructors().Any(c => c.GetParameters().Any(p => p.ParameterType == typeof(INavigationService)));
            view.BindingContext = takesNavigation
                ? ActivatorUtilities.CreateInstance(Provider, viewModelType, navigation)
                : ActivatorUtilities.CreateInstance(Provider, viewModelType);
        }

        Type GetViewModelType(Type viewType)
        {
            lock (_lock)
            {
                if (_viewModels.TryGetValue(viewType, out var explicitType))
                {
                    return explicitType;
                }
            }
            return _conventionCache.GetOrAdd(viewType, FindByConvention);
        }

        /// <summary>
        /// Views.X -> ViewModels.XViewModel (XModel first when X ends in View), in the view's assembly.
        /// </summary>
        static Type FindByConvention(Type viewType)
        {
            var fullName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var names = fullName.EndsWith("View") ? new[] { fullName + "Model", fullName + "ViewModel" } : new[] { fullName + "ViewModel" };
            return names.Select(n => viewType.Assembly.GetType(n)).FirstOrDefault(t => t != null);
        }
    }
}
