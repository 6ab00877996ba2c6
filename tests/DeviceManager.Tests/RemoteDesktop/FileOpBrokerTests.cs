using DeviceManager.remotedesktop.filetransfer;
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DeviceManager.Tests.Remote
{
    public class FileOpBrokerTests
    {
        /// <summary>The broker process's Main in the test: an exe emitted into the temporary program dir calls it.</summary>
        public static void RunBroker(string[] args)
        {
            FileBrokerServer.run(args[0]);
        }

        /// <summary>
        /// The test runner has no entry assembly, and FileBrokerServer confines itself to the entry assembly's folder:
        /// so the broker runs as an exe of its own, written into a temporary program dir, in an AppDomain of its own.
        /// </summary>
        private static string WriteBrokerExe(string dir)
        {
            var name = new AssemblyName("FileBrokerTestHost");
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, dir);
            TypeBuilder type = assembly.DefineDynamicModule(name.Name, name.Name + ".exe").DefineType("Program", TypeAttributes.Public);
            MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
            ILGenerator il = main.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(FileOpBrokerTests).GetMethod(nameof(RunBroker)));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save(name.Name + ".exe");
            return Path.Combine(dir, name.Name + ".exe");
        }

        /// <summary>
        /// The exe cannot start under Mono (Program holds a WPF field): FileOpBroker's pipe is answered by FileBrokerServer
        /// run from the broker exe above, in place of the process that start() runs.
        /// </summary>
        [Fact]
        public void RequestsAreCarriedOutInsideTheProgramDirOnlyUntilTheBrokerIsDisposed()
        {
            string root = Path.Combine(Path.GetTempPath(), "fileopbroker-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, "folder");
            string outside = root + "-outside";
            Directory.CreateDirectory(root);
            AppDomain domain = AppDomain.CreateDomain("FileOpBroker", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                string exe = WriteBrokerExe(root);
                Task server;
                using (var broker = new FileOpBroker("DeviceManagerTests-" + Guid.NewGuid().ToString("N")))
                {
                    server = Task.Run(() => domain.ExecuteAssembly(exe, new[] { broker.PipeName }));
                    broker.waitForConnection();

                    Assert.True(broker.send(new BrokerRequest { Op = BrokerOp.CreateFolder, Path = folder }).Success);
                    Assert.True(Directory.Exists(folder));

                    string upload = Path.Combine(folder, "sub", "a.txt");
                    Assert.True(broker.send(new BrokerRequest { Op = BrokerOp.UploadInit, Id = "1", Path = upload }).Success);
                    Assert.True(broker.send(new BrokerRequest { Op = BrokerOp.UploadChunk, Id = "1", DataBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes("hello ")) }).Success);
                    Assert.True(broker.send(new BrokerRequest { Op = BrokerOp.UploadChunk, Id = "1", DataBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes("world")), Finished = true }).Success);
                    Assert.Equal("hello world", File.ReadAllText(upload));

                    string renamed = Path.Combine(folder, "sub", "b.txt");
                    Assert.True(broker.send(new BrokerRequest { Op = BrokerOp.Rename, Path = upload, Path2 = renamed }).Success);
                    Assert.True(File.Exists(renamed) && !File.Exists(upload));

                    BrokerResponse refused = broker.send(new BrokerRequest { Op = BrokerOp.CreateFolder, Path = outside });
                    Assert.False(refused.Success);
                    Assert.Contains("outside the program directory", refused.Message);
                    Assert.False(Directory.Exists(outside));

                    Assert.True(broker.send(new BrokerRequest { Op = BrokerOp.Delete, Path = folder }).Success);
                    Assert.False(Directory.Exists(folder));
                }
                Assert.True(server.Wait(5000));
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(root, true);
                if (Directory.Exists(outside)) Directory.Delete(outside, true);
            }
        }
    }
}
