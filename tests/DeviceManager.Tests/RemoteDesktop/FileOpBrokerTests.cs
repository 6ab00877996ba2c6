using DeviceManager.remotedesktop.filetransfer;
using DeviceManager.Tests.Host;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DeviceManager.Tests.Remote
{
    public class FileOpBrokerTests
    {
        /// <summary>
        /// The exe cannot start under Mono (Program holds a WPF field): FileOpBroker's pipe is answered by FileBrokerServer
        /// run from HostFilesTests' broker exe in an AppDomain of its own, in place of the process that start() runs.
        /// </summary>
        [Fact]
        public void RequestsAreCarriedOutByTheBrokerUntilItIsDisposed()
        {
            string root = Path.Combine(Path.GetTempPath(), "fileopbroker-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, "folder");
            Directory.CreateDirectory(root);
            AppDomain domain = AppDomain.CreateDomain("FileOpBroker", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                string exe = HostFilesTests.WriteBrokerExe(root);
                Task server;
                using (var broker = new FileOpBroker("DeviceManagerTests-" + Guid.NewGuid().ToString("N")))
                {
                    server = Task.Run(() => domain.ExecuteAssembly(exe, new[] { broker.PipeName }));
                    broker.waitForConnection();

                    Assert.True(broker.send(new BrokerRequest { Op = BrokerOp.CreateFolder, Path = folder }).Success);
                    string upload = Path.Combine(folder, "a.txt");
                    Assert.True(broker.send(new BrokerRequest { Op = BrokerOp.UploadInit, Id = "1", Path = upload }).Success);
                    Assert.True(broker.send(new BrokerRequest { Op = BrokerOp.UploadChunk, Id = "1", DataBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes("hello")), Finished = true }).Success);
                    string renamed = Path.Combine(folder, "b.txt");
                    Assert.True(broker.send(new BrokerRequest { Op = BrokerOp.Rename, Path = upload, Path2 = renamed }).Success);
                    Assert.Equal("hello", File.ReadAllText(renamed));
                    Assert.True(broker.send(new BrokerRequest { Op = BrokerOp.Delete, Path = folder }).Success);
                    Assert.False(Directory.Exists(folder));
                }
                Assert.True(server.Wait(5000));
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(root, true);
            }
        }
    }
}
