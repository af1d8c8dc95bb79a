/*
 * Declares an async Apple sign-in that yields the signed-in AppleAccount.
 */
using System.Threading.Tasks;

namespace LanviVio.Code
{
    public interface IAppleSignInService
    {
        Task<AppleAccount> SignInAsync();
    }
}
