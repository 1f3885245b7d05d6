// Stand-in for Prism (MVVM framework): ViewModelLocator.AutowireViewModel, the attached property that gives
// a view its view model (set in XAML, or by the navigation service on every page it creates).
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    /// <summary>
    /// Setting AutowireViewModel to true creates the view's view model and makes it its BindingContext.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false, propertyChanged: OnAutowireViewModelChanged);

        public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

        static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool)newValue && bindable is Element element)
            {
                ContainerLocator.Current?.Autowire(element);
            }
        }
    }
}
