/*
 * Plain settable holder for the profile fields and token pair that IAppleSignInService.SignInAsync
 * returns.
 */
namespace LanviVio.Code
{
    public class AppleAccount
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public string RealUserStatus { get; set; }
        public string UserId { get; set; }

        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
