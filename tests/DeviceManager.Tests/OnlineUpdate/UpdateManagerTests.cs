using System;
using System.IO;
using OnlineUpdate;
using Xunit;

namespace DeviceManager.Tests.Update
{
    public class UpdateManagerTests
    {
        private const string PACKAGES = "[R3X]\nname=R3X plug-in\ndevice=R3X\n\n[Manuals]\nname=Manuals\ndefault=false\n";
        private const string NEWS = "_ENTRY_:202001011200 First\nHello\n";

        private static UpdateSetup Serve()
        {
            UpdateSetup setup = new UpdateSetup();
            UpdateSetup.Write(setup.ServerDir, "Packages.ini", PACKAGES);
            UpdateSetup.Write(setup.ServerDir, "News.deutsch.txt", NEWS);
            UpdateSetup.Write(setup.ServerDir, "News.english.txt", NEWS);
            setup.AddUpdate("R3X", 201901010000, "R3X.dll", "v1", "R3X/1.0.0/R3X.dll", "inner v1");
            setup.AddUpdate("R3X", 201902020000, "R3X.dll", "v2");
            setup.AddUpdate("Manuals", 201901010000, "manual.pdf", "pdf");
            return setup;
        }

        [Fact]
        public void UpdateInstallsTheSelectedPackagesInOrderAndBringsTheNews()
        {
            using (UpdateSetup setup = Serve())
            {
                UpdateResult result = new UpdateManager(setup.AppDir, "english").update();

                Assert.Equal(UpdateResult.PACKAGES_UPDATED, result);
                Assert.Equal(PACKAGES, setup.Read("Packages.ini"));
                Assert.Equal("v2", setup.Read("R3X.dll"));
                Assert.Equal("inner v1", setup.Read("R3X/1.0.0/R3X.dll"));
                Assert.Null(setup.Read("manual.pdf")); // default=false: not selected
                Assert.Equal(201902020000, new PackageManager(setup.AppDir, "english").getInstalledPackageTimestamps()["R3X"]);
                Assert.Equal(NEWS, setup.Read("News.deutsch.txt"));
                Assert.Equal(NEWS, setup.Read("News.english.txt"));
                Assert.Contains("+R3X_201901010000", setup.Read("Packages.log"));
            }
        }

        [Fact]
        public void CheckUpdatesAvailableSeesNewPackagesNewsAndInstaller()
        {
            using (UpdateSetup setup = Serve())
            {
                UpdateManager manager = new UpdateManager(setup.AppDir, "english");
                Assert.True(manager.checkUpdatesAvailable());
                manager.update();
                Assert.False(manager.checkUpdatesAvailable());

                UpdateSetup.Write(setup.ServerDir, "News.deutsch.txt", "_ENTRY_:202101011200 Second\n\n" + NEWS);
                Assert.True(manager.checkUpdatesAvailable());
                Assert.Equal(UpdateResult.NEWS_UPDATED, manager.update());
                Assert.False(manager.checkUpdatesAvailable());

                setup.AddUpdate("R3X", 201903030000, "R3X.dll", "v3");
                Assert.True(manager.checkUpdatesAvailable());

                UpdateSetup.Write(setup.ServerDir, "OnlineUpdater.version", (ApplicationDefaults.UPDATER_VERSION + 1).ToString());
                Assert.Equal(UpdateResult.NEW_INSTALLER_NEEDED, manager.update());
                Assert.Equal("v2", setup.Read("R3X.dll"));
            }
        }

        [Fact]
        public void CheckIniFileChangedNoticesAnEditOfOnlineUpdateIni()
        {
            using (UpdateSetup setup = Serve())
            {
                UpdateManager manager = new UpdateManager(setup.AppDir, "english");
                Assert.True(manager.checkIniFileChanged());
                manager.update();
                Assert.False(manager.checkIniFileChanged());

                File.AppendAllText(Path.Combine(setup.AppDir, "OnlineUpdate.ini"), "group=lab\n");
                Assert.True(manager.checkIniFileChanged());
            }
        }

        [Fact]
        public void CancelStopsTheDownloadAndInstallsNothing()
        {
            using (UpdateSetup setup = Serve())
            {
                UpdateManager manager = new UpdateManager(setup.AppDir, "english");
                manager.UpdateStateChanged += (s, e) =>
                {
                    if (e.CurrentAction == UpdateManagerEventArgs.Action.DOWNLOAD_UPDATE)
                        manager.CancelUpdate = true;
                };

                Assert.Throws<OperationCanceledException>(() => manager.update());
                Assert.False(manager.UpdateRunning);
                Assert.Null(setup.Read("R3X.dll"));
                Assert.False(new PackageManager(setup.AppDir, "english").getInstalledPackageTimestamps().ContainsKey("R3X"));
            }
        }
    }
}
