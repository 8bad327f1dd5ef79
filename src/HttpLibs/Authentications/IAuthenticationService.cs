/*
 * Signs a user in by password or by a stored refresh token, and each login reports success as a
 * bool.
 */
using System.Threading.Tasks;

namespace HttpLibs.Authentications
{
    public interface IAuthenticationService
    {
        bool CanLoginWithRefreshToken();
        Task<bool> LoginWithCredentials(string login, string password);
        Task<bool> LoginWithRefreshToken();
        Task Logout();
    }
}
