/*
 * Pairs a new password with the token presented for resetting it.
 */
namespace LanroRen.Helpers.Providers
{
    public class ResetPasswordWithTokenModel
    {
        public string NewPassword { get; set; }
        public string Token { get; set; }
    }
}
