using Xamarin.Essentials;

namespace GarreTra.Mobile.Helpers
{
    /// <summary>
    /// The signed-in user's values, kept in the device's Preferences across runs.
    /// </summary>
    public static class Settings
    {
        public static string AccessToken
        {
            get => Preferences.Get(nameof(AccessToken), null);
            set => Preferences.Set(nameof(AccessToken), value);
        }

        public static long UserID
        {
            get => Preferences.Get(nameof(UserID), 0L);
            set => Preferences.Set(nameof(UserID), value);
        }

        public static string UserProfileName
        {
            get => Preferences.Get(nameof(UserProfileName), null);
            set => Preferences.Set(nameof(UserProfileName), value);
        }

        public static string UserProfilePicture
        {
            get => Preferences.Get(nameof(UserProfilePicture), null);
            set => Preferences.Set(nameof(UserProfilePicture), value);
        }

        /// <summary>
        /// Removes every stored value, signing the user out.
        /// </summary>
        public static void ClearAllData()
        {
            Preferences.Clear();
        }
    }
}
