using System.IO;
using Microsoft.Win32;
using OnlineUpdate;
using Xunit;

namespace DeviceManager.Tests.Update
{
    public class PackageAndNewsTests
    {
        private const string EXTRA = "[server.Extra]\nurl=http://127.0.0.1:1/\n";

        [Fact]
        public void PackagesByDeviceNameMapsADeviceTypeToItsPackageFromEveryServer()
        {
            using (UpdateSetup setup = new UpdateSetup(EXTRA))
            {
                UpdateSetup.Write(setup.AppDir, "Packages.ini", "[R3X]\nname=R3X plug-in\nname.deutsch=R3X Plug-in\ndevice=R3X\n\n[Manuals]\ndefault=false\n");
                UpdateSetup.Write(setup.AppDir, "Packages.Extra.ini", "[R5]\nname=R5\ndevice=R5\ndefault=true\n");

                PackageManager packages = new PackageManager(setup.AppDir, "deutsch");

                Assert.Equal("R3X", packages.PackagesByDeviceName["R3X"].PackageName);
                Assert.Equal("R3X Plug-in", packages.PackagesByDeviceName["R3X"].Name);
                Assert.Equal("R5", packages.PackagesByDeviceName["R5"].PackageName);
                Assert.False(packages.PackagesByDeviceName.ContainsKey(""));
                Assert.Equal(new[] { "R3X", "R5" }, packages.getSelectedPackages().ToArray());
            }
        }

        [Fact]
        public void UninstallRunsThePackagesDeleteJob()
        {
            using (UpdateSetup setup = new UpdateSetup())
            {
                UpdateSetup.Write(setup.AppDir, "Packages.ini", "[R3X]\nname=R3X\nuninstall=R3X.dll; R3X\n");
                Directory.CreateDirectory(Path.Combine(setup.AppDir, "R3X", "1.0.0"));
                UpdateSetup.Write(setup.AppDir, "R3X/1.0.0/R3X.dll", "x");
                UpdateSetup.Write(setup.AppDir, "R3X.dll", "x");
                UpdateSetup.Write(setup.AppDir, "Other.dll", "x");
                UpdateSetup.Write(setup.AppDir, "Packages.state", "[package_timestamp]\nR3X=201901010000\nOther=201901010000\n");
                PackageManager packages = new PackageManager(setup.AppDir, "english");

                packages.uninstall("R3X");

                Assert.False(File.Exists(Path.Combine(setup.AppDir, "R3X.dll")));
                Assert.False(Directory.Exists(Path.Combine(setup.AppDir, "R3X")));
                Assert.True(File.Exists(Path.Combine(setup.AppDir, "Other.dll")));
                Assert.Equal(new[] { "Other" }, new System.Collections.Generic.List<string>(packages.getInstalledPackageTimestamps().Keys).ToArray());
            }
        }

        [Fact]
        public void NewsManagerGivesTheLatestInstalledNewsOfEveryServerAndTheLastRead()
        {
            string regpath = @"SOFTWARE\DeviceManagerTests\News" + System.Guid.NewGuid().ToString("N");
            using (UpdateSetup setup = new UpdateSetup(EXTRA))
            {
                UpdateSetup.Write(setup.AppDir, "News.deutsch.txt", "_ENTRY_:202001011200 A\ntext\n_ENTRY_:201901011200 B\n");
                UpdateSetup.Write(setup.AppDir, "News.Extra.deutsch.txt", "_ENTRY_:202102021300 C\n");
                NewsManager news = new NewsManager(setup.AppDir, regpath);
                try
                {
                    Assert.Equal(202102021300, news.getLatestInstalled());
                    Assert.Equal(0, news.getLastRead());
                    news.setLastRead(202102021300);
                    Assert.Equal(202102021300, new NewsManager(setup.AppDir, regpath).getLastRead());
                }
                finally
                {
                    Registry.CurrentUser.DeleteSubKeyTree(regpath);
                }
            }
        }
    }
}
