using Xunit;

namespace LanroRen.Tests.Jobs
{
    [Collection("QSService")]
    public class AnmeldungTests
    {
        private readonly QSServiceFixture server;

        public AnmeldungTests(QSServiceFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void LoginDownloadsTheMasterDataAndShowsTheList()
        {
            using (var telefon = new Telefon())
            {
                var screen = telefon.AnmeldenUndLaden(server);
                Assert.Contains("(BaustellenkontrolleView)", screen);
                Assert.Contains("Paul Prüfer", screen);
                Assert.Contains("Aktualisiert:", screen);
            }
        }
    }
}
