using System.Collections.Generic;
using System.Threading.Tasks;
using GarreTra.Mobile.Models;

namespace GarreTra.Mobile.Services
{
    /// <summary>
    /// Gives the request headers and signs the user in or up, keeping the token it gets.
    /// </summary>
    public interface IAuthHandler
    {
        Dictionary<string, string> GetHeaders(bool authRequired);
        Task<BaseModel<UserModel>> Login(string username, string password);
        Task<BaseModel<UserModel>> SignUp(SignUpModel signUpModel);
    }
}
