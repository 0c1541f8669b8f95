/*
 * Keeps the app's login data in the platform account store through Xamarin.Auth, under the service
 * name App.AppName. Every member looks up the first stored account for that service again, reads
 * or edits its Properties dictionary, and saves the whole account back. Nothing is cached in the
 * class. CreateCredentials has to run first, because the Password and URL setters and SaveToken
 * only change an account that already exists and do nothing when none is stored. The token is kept
 * as a JSON string and converted to and from UserTokenModel on each access.
 */
using System;
using Xamarin.Auth;
using LanroRen.PasswordManager;
using LanroRen.Models;

using System.Linq;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(LanroRen.Droid.CredentialsService))]
namespace LanroRen.Droid
{
    class CredentialsService : ICredentialsService
    {
        /// <summary>
        /// Returns null both when no account exists and when it has no Password entry, so callers
        /// can't tell these cases apart.
        /// </summary>
        public string Password
        {
            get
            {
                var account = AccountStore.Create(Xamarin.Forms.Forms.Context).FindAccountsForService(App.AppName).FirstOrDefault();
                if (account != null)
                {
                    if (!account.Properties.ContainsKey("Password"))
                        return null;

                    return account.Properties["Password"];
                }

                return null;

            }
            // Null or empty values are ignored rather than clearing the stored password. Otherwise
            // the key is added or overwritten and the account is saved again.
            set
            {
                var account = AccountStore.Create(Xamarin.Forms.Forms.Context).FindAccountsForService(App.AppName).FirstOrDefault();
                if (account != null)
                {
                    if (!String.IsNullOrEmpty(value))
                    {
                        if (account.Properties.ContainsKey("Password"))
                        {
                            account.Properties["Password"] = value;
                        }
                        else
                        {
                            account.Properties.Add("Password", value);
                        }

                        AccountStore.Create(Xamarin.Forms.Forms.Context).Save(account, App.AppName);
                    }
                }
            }
        }

        /// <summary>
        /// The stored JSON is deserialized on every read, so each get returns a new UserTokenModel.
        /// Changes to that object are not stored until it is assigned back.
        /// </summary>
        public UserTokenModel Token
        {
            get
            {
                var account = AccountStore.Create(Xamarin.Forms.Forms.Context).FindAccountsForService(App.AppName).FirstOrDefault();
                if (account != null)
                {
                    if (!account.Properties.ContainsKey("Token"))
                        return null;

                    return JsonConvert.DeserializeObject<UserTokenModel>(account.Properties["Token"]);
                }

                return null;
            }
            set
            {
                SaveToken(value);
            }
        }

        /// <summary>
        /// Uses the same lookup as Password: null when there is no account or no URL entry.
        /// </summary>
        public string URL
        {
            get
            {
                var account = AccountStore.Create(Xamarin.Forms.Forms.Context).FindAccountsForService(App.AppName).FirstOrDefault();
                if (account != null)
                {
                    if (!account.Properties.ContainsKey("URL"))
                        return null;

                    return account.Properties["URL"];
                }

                return null;

            }
            // Like the Password setter, this writes only when an account exists and the value is
            // non-empty.
            set
            {
                var account = AccountStore.Create(Xamarin.Forms.Forms.Context).FindAccountsForService(App.AppName).FirstOrDefault();
                if (account != null)
                {
                    if (!String.IsNullOrEmpty(value))
                    {
                        if (account.Properties.ContainsKey("URL"))
                        {
                            account.Properties["URL"] = value;
                        }
                        else
                        {
                            account.Properties.Add("URL", value);
                        }

                        AccountStore.Create(Xamarin.Forms.Forms.Context).Save(account, App.AppName);
                    }
                }
            }
        }

        /// <summary>
        /// The user name lives on the account object, set in CreateCredentials, not in Properties.
        /// </summary>
        public string Username
        {
            get
            {
                var account = AccountStore.Create(Xamarin.Forms.Forms.Context).FindAccountsForService(App.AppName).FirstOrDefault();
                if (account == null)
                    return null;

                return account.Username;
            }
        }

        /// <summary>
        /// Removes only the first matching account, so clearing several takes repeated calls.
        /// </summary>
        public void DeleteCredentials()
        {
            var account = AccountStore.Create(Xamarin.Forms.Forms.Context).FindAccountsForService(App.AppName).FirstOrDefault();
            if (account != null)
            {
                AccountStore.Create(Xamarin.Forms.Forms.Context).Delete(account, App.AppName);
            }
        }

        public bool HasCredentials()
        {
            return AccountStore.Create(Xamarin.Forms.Forms.Context).FindAccountsForService(App.AppName).Any();
        }

        /// <summary>
        /// Both arguments must be non-blank, or nothing happens. The loop deletes accounts one per
        /// call until none is left, so the new account is the only one and FirstOrDefault elsewhere
        /// finds it. It starts with just the password, so any earlier URL and Token entries are
        /// gone and must be set again.
        /// </summary>
        public void CreateCredentials(string username, string password)
        {
            if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            {
                while (HasCredentials()) DeleteCredentials();

                var account = new Xamarin.Auth.Account
                {
                    Username = username
                };
                account.Properties.Add("Password", password);
                AccountStore.Create(Xamarin.Forms.Forms.Context).Save(account, App.AppName);
            }
        }

        /// <summary>
        /// A non-null token is serialized and added or replaced, but only if an account exists. A
        /// null token removes the Token entry and saves. With no account, nothing is stored either
        /// way.
        /// </summary>
        public void SaveToken(UserTokenModel token)
        {
            var account = AccountStore.Create(Xamarin.Forms.Forms.Context).FindAccountsForService(App.AppName).FirstOrDefault();
            if (token != null)
            {
                if (account != null)
                {
                    string _token = JsonConvert.SerializeObject(token, typeof(UserTokenModel), new JsonSerializerSettings());

                    if (!account.Properties.ContainsKey("Token"))
                    {
                        account.Properties.Add("Token", _token);
                        AccountStore.Create(Xamarin.Forms.Forms.Context).Save(account, App.AppName);
                    }
                    else
                    {
                        account.Properties["Token"] = _token;
                        AccountStore.Create(Xamarin.Forms.Forms.Context).Save(account, App.AppName);
                    }
                }
            }
            else if (account != null && account.Properties.ContainsKey("Token"))
            {
                account.Properties.Remove("Token");
                AccountStore.Create(Xamarin.Forms.Forms.Context).Save(account, App.AppName);
            }
        }
    }
}
