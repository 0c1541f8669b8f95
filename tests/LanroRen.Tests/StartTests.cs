/*
 * Starts the app on a new, empty device folder and checks that the login page comes first, with
 * the three entries and a disabled Anmelden button. Typed text shows as typed in the user entry
 * and as one asterisk per character in the password entry, so "geheim" becomes six asterisks. Quit
 * runs in finally so the phone stops even when an assert fails.
 */
using System;
using System.IO;
using AndroidHost;
using Xunit;

namespace LanroRen.Tests
{
    public class StartTests
    {
        [Fact]
        public void FreshDeviceShowsTheLoginPage()
        {
            var device = Path.Combine(Path.GetTempPath(), "lanroren-start-" + Guid.NewGuid().ToString("N"));
            var phone = new Phone(TextWriter.Null);
            try
            {
                phone.Start(device);
                var screen = phone.Screen();

                Assert.Contains("=== Page: Anmeldung (LoginView) ===", screen);
                Assert.Contains("Entry#entryWebService [Server-URL]", screen);
                Assert.Contains("Entry#entryUser [Benutzername]", screen);
                Assert.Contains("Entry#entryPass [Passwort]", screen);
                Assert.Contains("Button#AuthButton: [Anmelden] (disabled)", screen);

                phone.Do("type entryUser max");
                phone.Do("type entryPass geheim");
                screen = phone.Screen();
                Assert.Contains("Entry#entryUser [Benutzername]: \"max\"", screen);
                Assert.Contains("Entry#entryPass [Passwort]: \"******\"", screen);
            }
            finally
            {
                phone.Quit();
            }
        }
    }
}
