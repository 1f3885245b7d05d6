/*
 * Copies a signed-in user's details into Settings and reports login state from them; both methods
 * turn any exception into false rather than throwing it.
 */
using GarreTra.Mobile.Models;
using System;

namespace GarreTra.Mobile.Helpers
{
    public class AccountHelper
    {
        public static bool StoreAccount(UserModel user)
        {
            try
            {
                // A null token leaves the previously stored token in place.
                if (user.AccessToken != null)
                    Settings.AccessToken = user.AccessToken;

                Settings.UserID = user.Id;
                Settings.UserProfileName = user.Name;
                Settings.UserProfilePicture = user.ProfilePicture;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsLoggedIn()
        {
            try
            {
                // Being logged in needs both a non-zero user id and a stored token.
                if (Settings.UserID != 0 && Settings.AccessToken != null)
                    return true;

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
