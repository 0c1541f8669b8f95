// Stand-in for Xamarin.Auth 1.x: accounts kept in a file of the app's data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account()
        {
        }

        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>Accounts under the alias "username-serviceId" in FilesDir/Xamarin.Social.Accounts (JSON); read anew by every Create.</summary>
    public class AccountStore
    {
        private const string FileName = "Xamarin.Social.Accounts";
        private readonly string path;
        private readonly Dictionary<string, Account> accounts;

        private AccountStore(Context context)
        {
            path = Path.Combine((context ?? Android.App.Application.Context).FilesDir.AbsolutePath, FileName);
            accounts = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, Account>>(File.ReadAllText(path))
                : new Dictionary<string, Account>();
        }

        public static AccountStore Create(Context context) => new AccountStore(context);

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            return accounts.Where(a => a.Key.EndsWith("-" + serviceId))
                .Select(a => new Account(a.Value.Username, a.Value.Properties))
                .OrderBy(a => a.Username)
                .ToList();
        }

        public void Save(Account account, string serviceId)
        {
            accounts[account.Username + "-" + serviceId] = new Account(account.Username, account.Properties);
            Write();
        }

        public void Delete(Account account, string serviceId)
        {
            accounts.Remove(account.Username + "-" + serviceId);
            Write();
        }

        private void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Stored as readable JSON; the library's Android store keeps these accounts in a
            // password-protected Java keystore file of the same name.
            File.WriteAllText(path, JsonSerializer.Serialize(accounts));
        }
    }
}
