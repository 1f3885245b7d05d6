/*
 * Declares the account calls to the API: sign-in, sign-up, the username check and the country
 * list, each answered in the BaseModel envelope.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarreTra.Mobile.Models;

namespace GarreTra.Mobile.Services.APIServices.Interfaces
{
    public interface IAccountService
    {
        Task<BaseModel<UserModel>> Login(string username, string password);
        Task<BaseModel<UserModel>> SignUp(SignUpModel signUpModel);
        Task<BaseModel<bool>> UsernameAvailability(string username);
        Task<BaseModel<IEnumerable<CountryModel>>> ListCountries(int start = 0, int limit = 0);
    }
}
