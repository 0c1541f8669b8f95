/*
 * Implements ICredentialsService with in-memory instance properties next to static fields shared
 * by the whole process. CreateCredentials ignores both arguments: it resets the instance values to
 * empty strings and a new token, and clears the background-task flag and DbPath. DeleteCredentials
 * does nothing, and HasCredentials always returns true.
 */
using LanroRen.Models;
using LanroRen.PasswordManager;

namespace LanroRen.Helpers
{
    public class UwpCredentialHelper : ICredentialsService
    {
        /// <summary>
        /// These fields are static, so every instance and every caller in the process sees the same
        /// values.
        /// </summary>
        public static bool IsUwpBackgroundTaskRequest = false;
        public static bool IsUwpTransferPostProcessing = false;
        public static string LastTransferredUwpKontrollePageAddress = null;
        public static string DbPath;
        public static bool DbFileExists;

        public string Password
        {
            get;
            set;
        }

        public string Username
        {
            get;
            set;
        }

        public UserTokenModel Token
        {
            get;
            set;
        }

        public string URL
        {
            get;
            set;
        }

        public void CreateCredentials(string username, string password)
        {
            Username = string.Empty;
            Password = string.Empty;
            Token = new UserTokenModel();
            URL = string.Empty;
            IsUwpBackgroundTaskRequest = false;
            DbPath = string.Empty;
        }

        public void DeleteCredentials()
        {
        }

        public bool HasCredentials()
        {
                        return true;
        }
    }
}
