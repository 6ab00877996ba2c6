using DeviceManager.communication.connection;
using DeviceManager.remotedesktop.filetransfer;
using DeviceManager.util;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DeviceManager.Tests.Host
{
    public class HostFilesTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void ManualManagerTakesTheLocaleSectionWithItsSeparators()
        {
            File.WriteAllText(file, "[deutsch]\nHandbuch;manual\\de.pdf\n[English]\n//Manuals\n User manual;manual\\en.pdf \n\nno separator\n[other]\nOther;other.pdf\n");

            ManualManager.load(file, "english");

            var list = ManualManager.getList();
            Assert.Equal(2, list.Count);
            Assert.IsType<ManualManager.SeparatorItem>(list[0]);
            Assert.Equal("Manuals", list[0].text);
            var manual = Assert.IsType<ManualManager.ManualItem>(list[1]);
            Assert.Equal("User manual", manual.text);
            Assert.Equal("manual\\en.pdf", manual.manualFile);
        }

        [Fact]
        public void TransportServerConfigReadsAValidFile()
        {
            File.WriteAllText(file, "<transportserver><url> localhost </url><port>5000</port><username>user</username><password>secret</password></transportserver>");

            var config = TransportServerConfig.load(file);

            Assert.True(config.Valid);
            Assert.Equal("localhost", config.Server);
            Assert.Equal(5000, config.Port);
            Assert.Equal("user", config.Username);
            Assert.Equal("secret", config.Password);
        }

        [Fact]
        public void TransportServerConfigRejectsABrokenFile()
        {
            File.WriteAllText(file, "<transportserver><url>localhost</url><port>70000</port><username>user</username><password>secret</password></transportserver>");

            var config = TransportServerConfig.load(file);

            Assert.False(config.Valid);
            Assert.Contains("port", config.ErrorMessage);
            Assert.Null(TransportServerConfig.load(file + ".missing"));
        }

        /// <summary>The broker process's Main in the test: an exe emitted into the temporary program dir calls it.</summary>
        public static void RunBroker(string[] args)
        {
            FileBrokerServer.run(args[0]);
        }

        /// <summary>
        /// The test runner has no entry assembly, and FileBrokerServer confines itself to the entry assembly's folder:
        /// so the broker runs as an exe of its own, written into a temporary program dir, in an AppDomain of its own.
        /// </summary>
        internal static string WriteBrokerExe(string dir)
        {
            var name = new AssemblyName("FileBrokerTestHost");
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, dir);
            TypeBuilder type = assembly.DefineDynamicModule(name.Name, name.Name + ".exe").DefineType("Program", TypeAttributes.Public);
            MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
            ILGenerator il = main.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(HostFilesTests).GetMethod(nameof(RunBroker)));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save(name.Name + ".exe");
            return Path.Combine(dir, name.Name + ".exe");
        }

        [Fact]
        public void FileBrokerServerCarriesOutRequestsInsideTheProgramDirOnly()
        {
            string pipeName = "DeviceManagerTests-" + Guid.NewGuid().ToString("N");
            string root = Path.Combine(Path.GetTempPath(), "brokertest-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, "folder");
            string outside = root + "-outside";
            Directory.CreateDirectory(root);
            AppDomain domain = AppDomain.CreateDomain("FileBroker", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                string exe = WriteBrokerExe(root);
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut))
                {
                    Task broker = Task.Run(() => domain.ExecuteAssembly(exe, new[] { pipeName }));
                    pipe.WaitForConnection();
                    Func<BrokerRequest, BrokerResponse> send = request =>
                    {
                        BrokerPipe.writeMessage(pipe, JsonConvert.SerializeObject(request));
                        return JsonConvert.DeserializeObject<BrokerResponse>(BrokerPipe.readMessage(pipe));
                    };

                    Assert.True(send(new BrokerRequest { Op = BrokerOp.CreateFolder, Path = folder }).Success);
                    Assert.True(Directory.Exists(folder));

                    string upload = Path.Combine(folder, "sub", "a.txt");
                    Assert.True(send(new BrokerRequest { Op = BrokerOp.UploadInit, Id = "1", Path = upload }).Success);
                    Assert.True(send(new BrokerRequest { Op = BrokerOp.UploadChunk, Id = "1", DataBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes("hello ")) }).Success);
                    Assert.True(send(new BrokerRequest { Op = BrokerOp.UploadChunk, Id = "1", DataBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes("world")), Finished = true }).Success);
                    Assert.Equal("hello world", File.ReadAllText(upload));

                    string renamed = Path.Combine(folder, "sub", "b.txt");
                    Assert.True(send(new BrokerRequest { Op = BrokerOp.Rename, Path = upload, Path2 = renamed }).Success);
                    Assert.True(File.Exists(renamed) && !File.Exists(upload));

                    BrokerResponse refused = send(new BrokerRequest { Op = BrokerOp.CreateFolder, Path = outside });
                    Assert.False(refused.Success);
                    Assert.Contains("outside the program directory", refused.Message);
                    Assert.False(Directory.Exists(outside));

                    Assert.True(send(new BrokerRequest { Op = BrokerOp.Delete, Path = folder }).Success);
                    Assert.False(Directory.Exists(folder));

                    Assert.True(send(new BrokerRequest { Op = BrokerOp.Shutdown }).Success);
                    Assert.True(broker.Wait(5000));
                }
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
