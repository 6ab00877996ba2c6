using System;
using System.IO;
using System.IO.Compression;

namespace DeviceManager.Tests.Update
{
    /// <summary>
    /// A temp app dir whose OnlineUpdate.ini points at a stubs/UpdateServer on loopback, which serves a temp folder.
    /// </summary>
    public sealed class UpdateSetup : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "dm-update-" + Guid.NewGuid().ToString("N"));
        public readonly string AppDir;
        public readonly string ServerDir;
        public readonly UpdateServer.Server Server;

        public UpdateSetup(string extraServers = "")
        {
            AppDir = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;
            ServerDir = Directory.CreateDirectory(Path.Combine(root, "server")).FullName;
            Server = new UpdateServer.Server(ServerDir);
            File.WriteAllText(Path.Combine(AppDir, "OnlineUpdate.ini"), "[server]\nurl=" + Server.URL + "\n" + extraServers);
        }

        /// <summary>Puts the update &lt;package&gt;/&lt;package&gt;_&lt;stamp&gt;.zip on the server, holding name/text pairs.</summary>
        public void AddUpdate(string package, long stamp, params string[] files)
        {
            string dir = Directory.CreateDirectory(Path.Combine(ServerDir, package)).FullName;
            using (ZipArchive zip = new ZipArchive(File.Create(Path.Combine(dir, package + "_" + stamp + ".zip")), ZipArchiveMode.Create))
            {
                for (int i = 0; i < files.Length; i += 2)
                {
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry(files[i]).Open()))
                        w.Write(files[i + 1]);
                }
            }
        }

        public static void Write(string dir, string name, string text)
        {
            File.WriteAllText(Path.Combine(dir, name), text);
        }

        public string Read(string name)
        {
            string path = Path.Combine(AppDir, name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(root, true);
        }
    }
}
