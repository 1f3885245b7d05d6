// Stand-in for Prism (MVVM framework): the container (registrations handed on to
// Microsoft.Extensions.DependencyInjection), the page registry and the view-model lookup.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    /// <summary>
    /// Resolves registered types.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);

        T Resolve<T>();
    }

    /// <summary>
    /// Takes the registrations of the app and of the platform.
    /// </summary>
    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterInstance<T>(T instance);

        /// <summary>
        /// Makes the page reachable by name (default: its class name); its view model is found by convention.
        /// </summary>
        IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page;

        /// <summary>
        /// Makes the page reachable by name with the given view model.
        /// </summary>
        IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page where TViewModel : class;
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
    internal sealed class PrismContainer : IContainerRegistry, IContainerProvider
    {
        readonly IServiceCollection _services = new ServiceCollection();
        readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();
        readonly Dictionary<Type, Type> _viewModels = new Dictionary<Type, Type>();
        readonly ConcurrentDictionary<Type, Type> _conventionCache = new ConcurrentDictionary<Type, Type>();
        readonly ConditionalWeakTable<Element, object> _wired = new ConditionalWeakTable<Element, object>();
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

        public IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            lock (_lock)
            {
                _pages[name ?? typeof(TView).Name] = typeof(TView);
            }
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page where TViewModel : class
        {
            lock (_lock)
            {
                _viewModels[typeof(TView)] = typeof(TViewModel);
            }
            return RegisterForNavigation<TView>(name);
        }

        public object Resolve(Type type)
        {
            var provider = Provider;
            return provider.GetService(type) ?? (type.IsAbstract ? provider.GetRequiredService(type) : ActivatorUtilities.CreateInstance(provider, type));
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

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
        /// Gives the view its own view model (explicit pair, else convention), with an INavigationService
        /// for the page the view sits on. Does nothing when there is no view model or it already has one.
        /// </summary>
        internal void Autowire(Element view)
        {
            var viewModelType = GetViewModelType(view.GetType());
            lock (_wired)
            {
                if (viewModelType == null || _wired.TryGetValue(view, out _))
                {
                    return;
                }
                _wired.Add(view, null);
            }
            var navigation = new PageNavigationService(this, view);
            var takesNavigation = viewModelType.GetConstructors().Any(c => c.GetParameters().Any(p => p.ParameterType == typeof(INavigationService)));
            var viewModel = takesNavigation
                ? ActivatorUtilities.CreateInstance(Provider, viewModelType, navigation)
                : ActivatorUtilities.CreateInstance(Provider, viewModelType);
            lock (_wired)
            {
                _wired.Remove(view);
                _wired.Add(view, viewModel);
            }
            view.BindingContext = viewModel;
        }

        /// <summary>
        /// True when the element's BindingContext is a view model it was given by autowiring.
        /// </summary>
        internal bool HasOwnViewModel(Element element) => _wired.TryGetValue(element, out var viewModel) && ReferenceEquals(viewModel, element.BindingContext);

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
        /// Views.X -> ViewModels.XViewModel (XModel when X ends in View; XViewModel for XPage too), in the
        /// view's assembly; failing that the same class name in any ViewModels namespace of that assembly.
        /// </summary>
        static Type FindByConvention(Type viewType)
        {
            var fullName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var names = new List<string>();
            if (fullName.EndsWith("View"))
            {
                names.Add(fullName + "Model");
            }
            names.Add(fullName + "ViewModel");
            if (fullName.EndsWith("Page") && fullName.Length > 4)
            {
                names.Add(fullName.Substring(0, fullName.Length - 4) + "ViewModel");
            }
            var assembly = viewType.Assembly;
            var found = names.Select(n => assembly.GetType(n)).FirstOrDefault(t => t != null);
            if (found != null || assembly == typeof(Page).Assembly)
            {
                return found;
            }
            var shortNames = names.Select(n => n.Substring(n.LastIndexOf('.') + 1)).ToList();
            return LoadableTypes(assembly)
                .Where(t => t.Namespace != null && (t.Namespace.EndsWith(".ViewModels") || t.Namespace.Contains(".ViewModels.")) && shortNames.Contains(t.Name))
                .OrderBy(t => shortNames.IndexOf(t.Name))
                .FirstOrDefault();
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
