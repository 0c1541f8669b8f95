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

                Assert.Contains("LoginView", screen);
                Assert.Contains("Entry#entryWebService", screen);
                Assert.Contains("Entry#entryUser", screen);
                Assert.Contains("Entry#entryPass", screen);
                Assert.Contains("[Authentifizieren]", screen);

                phone.Do("type entryUser max");
                phone.Do("type entryPass geheim");
                screen = phone.Screen();
                Assert.Contains("\"max\"", screen);
                Assert.Contains("\"******\"", screen);
            }
            finally
            {
                phone.Quit();
            }
        }
    }
}
