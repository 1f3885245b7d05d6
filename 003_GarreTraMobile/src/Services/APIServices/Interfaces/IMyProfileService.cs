/*
 * Declares the signed-in user's profile calls: reading the profile, saving edited info, and
 * changing the password given the old one.
 */
using System.Threading.Tasks;
using GarreTra.Mobile.Models;

namespace GarreTra.Mobile.Services.APIServices.Interfaces
{
    public interface IMyProfileService
    {
        Task<BaseModel<ProfileModel>> MyProfile();
        Task<BaseModel<ProfileModel>> UpdateProfileInfo(ProfileModel profile);
        Task<BaseModel<bool>> ResetPassword(string oldpassword, string newpassword);
    }
}
