/*
 * Carries login credentials plus a host name and an optional client number that may stay null.
 */
namespace LanroRen.Helpers.Providers
{
    public class ValidateUserModel
    {
        public string Password { get; set; }
        public string Username { get; set; }
        public int? ClientId { get; set; }
        public string HostName { get; set; }
    }
}
