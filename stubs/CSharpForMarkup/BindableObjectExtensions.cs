// Stand-in for CSharpForMarkup (extension methods for building Xamarin.Forms views in C#): the Bind
// extension TrimControl uses to bind a property of a view it builds to one of its own properties.
using Xamarin.Forms;

namespace CSharpForMarkup
{
    public static class BindableObjectExtensions
    {
        /// <summary>
        /// Binds targetProperty of bindable to path on source and returns bindable, so calls chain inside
        /// object and collection initializers.
        /// </summary>
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path, object source)
            where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, source: source));
            return bindable;
        }
    }
}
