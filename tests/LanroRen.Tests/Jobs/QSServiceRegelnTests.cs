/*
 * Checks that tapping init_button answers from the Android entry of the service's "AppVersions"
 * seed. A raised CurrentVersion gives an update alert, and a raised MinimumVersion adds an
 * incompatibility alert after it. In neither case may the stored LastUpdate value change. The seed
 * entry is shared by the whole "QSService" collection, so the finally block puts both versions
 * back.
 */
using System;
using System.Linq;
using LanroRen.Data;
using LanroRen.Models;
using Xunit;

namespace LanroRen.Tests.Jobs
{
    [Collection("QSService")]
    public class QSServiceRegelnTests
    {
        private readonly QSServiceFixture server;

        public QSServiceRegelnTests(QSServiceFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void CompatibilityCheckAnswersFromTheVersionSettings()
        {
            // The tests change this node in place and expect the next version check to see the
            // change, so the fixture's store has to hand out the live entry.
            var android = server.Server.Store.Seed("AppVersions").AsArray().First(e => (string)e["Platform"] == "Android");
            // A Func, so each call reads the LastUpdate row again after the app has worked; Single
            // throws if the row is missing or duplicated.
            Func<string> letzteAktualisierung = () => new Datenbank<AppInfoModel>().Laden(a => a.AppInfoKey == AppInfoModel.AppInfoKeys.LastUpdate, false).Single().AppInfoValue;
            using (var telefon = new Telefon())
            {
                try
                {
                    telefon.AnmeldenUndLaden(server);
                    var vorher = letzteAktualisierung();
                    android["MinimumVersion"] = "1.1.0";
                    android["CurrentVersion"] = "1.1.0";

                    // With both versions at 1.1.0, two alerts are expected in order: answering the
                    // update alert brings up the incompatibility alert.
                    telefon.Do("tap init_button");
                    Assert.Contains("--- Alert: App-Update verfügbar:", telefon.WarteAuf("--- Alert"));
                    var screen = telefon.Do("answer Danke schön!");
                    Assert.Contains("--- Alert: Inkompatible App-Version: Die verwendete Version", screen);
                    telefon.Do("answer Danke schön!", "wait 1");
                    // The rejected check must not touch LastUpdate.
                    Assert.Equal(vorher, letzteAktualisierung());

                    // Only CurrentVersion stays raised now, so only the update alert is expected.
                    android["MinimumVersion"] = "1.0.0";
                    telefon.Do("tap init_button");
                    Assert.Contains("--- Alert: App-Update verfügbar:", telefon.WarteAuf("--- Alert"));
                    telefon.Do("answer Danke schön!", "wait 1");
                    Assert.Equal(vorher, letzteAktualisierung());
                }
                finally
                {
                    // Runs even when an assert fails, so later tests see 1.0.0 again.
                    android["MinimumVersion"] = "1.0.0";
                    android["CurrentVersion"] = "1.0.0";
                }
            }
        }
    }
}
