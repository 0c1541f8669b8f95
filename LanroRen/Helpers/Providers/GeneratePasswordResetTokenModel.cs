/*
 * Carries a user name and a token lifetime counted in minutes.
 */
namespace LanroRen.Helpers.Providers
{
    public class GeneratePasswordResetTokenModel
    {
        public int TokenExpirationInMinutesFromNow { get; set; }
        public string Username { get; set; }
    }
}
