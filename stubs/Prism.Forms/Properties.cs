// Stand-in for Prism (MVVM framework): the `http://prismlibrary.com` XAML namespace maps to the
// namespaces that hold ViewModelLocator and DialogLayout.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Services.Dialogs.Xaml")]
