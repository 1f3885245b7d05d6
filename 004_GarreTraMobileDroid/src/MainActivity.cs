/*
 * Starts the Android app. OnCreate sets up Xamarin.Forms and loads the shared App, handing it
 * AndroidInitializer, whose RegisterTypes adds the Android-only services to the same container.
 */
using Android.App;
using Android.OS;
using GarreTra.Mobile.Droid.Helpers;
using GarreTra.Mobile.Droid.Services;
using GarreTra.Mobile.Helpers;
using Norberex.RestClient.Interfaces;
using Prism;
using Prism.Ioc;

namespace GarreTra.Mobile.Droid
{
    /// <summary>
    /// MainLauncher makes this the activity that the launcher opens.
    /// </summary>
    [Activity(Label = "GarreTra", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Forms.Init must run before any Forms object is created, so it comes before new App.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App(new AndroidInitializer()));
        }
    }

    /// <summary>
    /// Registers the Android implementations the shared app resolves.
    /// </summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<IPlatformHttpClient, AndroidHttpClient>();
            containerRegistry.Register<IVideoPicker, VideoPicker>();
        }
    }
}
