using LanroRen.Models;
using System.Linq;

namespace LanroRen.PasswordManager
{
    /// <summary>
    /// Interface implmented by the local app database for working with credential manager
    /// </summary>
    public interface ICredentialsService
    {
        /// <summary>
        /// Gets the username value from the credentials
        /// </summary>
        string Username { get; }

        /// <summary>
        /// Gets and sets a password
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Gets / sets the user's JSON Web Token provided by the authentication process against the host-server for the duration of the app session
        /// </summary>
        UserTokenModel Token { get; set; } 

        /// <summary>
        /// Gets or sets the servers base url.
        /// Intended to save the host-server url properly over app sessions
        /// </summary>
        string URL { get; set; } 

        /// <summary>
        /// Saves a set of username and password into the platform's secure storage 
        /// </summary>
        /// <param name="username">the value to be stored as username in the secure storage</param>
        /// <param name="password">the value to be stored as password in the secure storage</param>
        void CreateCredentials(string username, string password);

        /// <summary>
        /// If a username and a password have been previously saved with methods in this interface 
        /// it is possible to delete them again to this method
        /// </summary>
        void DeleteCredentials();

        /// <summary>
        /// Checkes whether a set of username and password has been previously saved 
        /// by methods in this interface
        /// </summary>
        /// <returns>true if there is a saved username with password combination, false if not</returns>
        bool HasCredentials();
    }
}
