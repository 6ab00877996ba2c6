using DeviceManager.communication;
using DeviceManager.communication.connection;
using DeviceManager.remotedesktop;
using DeviceManager.remotedesktop.messages;
using DeviceManager.Tests.Host;
using Plugin.communication;
using STHTransportServerControl;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using TransportServer;
using Xunit;
using static STHTransportServerControl.TransportServerControl;

namespace DeviceManager.Tests.Remote
{
    /// <summary>RemoteDesktop with a screen of 4 x 40 pixels in memory in place of the Windows screen.</summary>
    public class MemoryScreenDesktop : RemoteDesktop
    {
        public static readonly DesktopInfoMessage Info = new DesktopInfoMessage { bitsperpixel = 32, width = 4, height = 40, dpiX = 96, dpiY = 120 };
        public readonly int[] Pixels = Enumerable.Repeat(unchecked((int)0xFF000000), 4 * 40).ToArray();

        protected override DesktopInfoMessage readScreenInfo() => new DesktopInfoMessage(Info);
        protected override int[] captureScreen(int width, int height) => (int[])Pixels.Clone();
        protected override void readCursor(out int x, out int y) { x = 2; y = 30; }
    }

    /// <summary>Both ends of transport server channels, through the relay on loopback.</summary>
    public class RemoteChannelTests : IDisposable
    {
        private readonly Relay relay = new Relay(IPAddress.Loopback, 0, new Dictionary<string, string> { { "user", "secret" } });
        private readonly List<TransportServerControl> controls = new List<TransportServerControl>();
        private readonly ManualResetEventSlim done = new ManualResetEventSlim(false);
        private readonly string appDir = Path.Combine(Path.GetTempPath(), "remotedesktop-" + Guid.NewGuid().ToString("N"));
        private readonly MemoryScreenDesktop desktop = new MemoryScreenDesktop();
        private TransportServerChannel channel;
        private TransportserverConnection connection;

        public RemoteChannelTests()
        {
            relay.Start();
            Directory.CreateDirectory(appDir);
            File.WriteAllText(Path.Combine(appDir, "transportserver.ini"),
                "<transportserver><url>127.0.0.1</url><port>" + relay.Port + "</port><username>user</username><password>secret</password></transportserver>");
            ApplicationData.ApplicationPath = appDir;
        }

        public void Dispose()
        {
            done.Set();
            desktop.dispose();
            controls.ForEach(c => c.disconnect());
            relay.Stop();
            Directory.Delete(appDir, true);
        }

        /// <summary>A client logged in as user at the relay; controls takes it, to disconnect it at the end.</summary>
        private TransportServerControl loggedIn(string application, string description)
        {
            TransportServerControl control = new TransportServerControl("127.0.0.1", relay.Port);
            control.ControlData.Application = application;
            control.ControlData.Description = description;
            control.ControlData.UserName = "user";
            control.ControlData.Password = "secret";
            controls.Add(control);
            BlockingCollection<ConnectionState> states = new BlockingCollection<ConnectionState>();
            control.ConnectionChanged += (s, e) => states.Add(e.State);
            control.connect();
            ConnectionState state;
            while ((state = take(states)) == ConnectionState.CONNECTING)
            {
            }
            Assert.Equal(ConnectionState.CONNECTED, state);
            return control;
        }

        /// <summary>The one client that the manager's application lists.</summary>
        private static Client listed(TransportServerControl manager)
        {
            BlockingCollection<ClientList> lists = new BlockingCollection<ClientList>();
            manager.ClientListReceived += (s, e) => lists.Add(e.ClientList);
            manager.getClientList(manager.ControlData.Application, null);
            KeyValuePair<string, Client> entry = Assert.Single(take(lists).Clients);
            Assert.Equal(entry.Key, entry.Value.ID);
            return entry.Value;
        }

        private static T take<T>(BlockingCollection<T> events)
        {
            Assert.True(events.TryTake(out T item, 10000));
            return item;
        }

        /// <summary>Opens a channel from opener to the client targetID and gives it, open until the test ends.</summary>
        private TransportServerChannel open(TransportServerControl opener, string targetID, string channelName)
        {
            BlockingCollection<TransportServerChannel> opened = new BlockingCollection<TransportServerChannel>();
            opener.ChannelConnectionHandler += (s, e) =>
            {
                e.Handled = true;
                opened.Add(e.Channel);
                done.Wait();
            };
            opener.connectChannel(targetID, channelName, Guid.NewGuid().ToString("N"));
            return take(opened);
        }

        /// <summary>Starts the desktop and connects to it as a remote client: as soon as the relay lists it, a channel.</summary>
        private void connectDesktop()
        {
            desktop.connect();
            Assert.True(desktop.IsRunning);
            TransportServerControl client = loggedIn(RemoteDesktop.APPLICATION, "client");
            Client target = null;
            for (int tries = 0; target == null; tries++)
            {
                Assert.True(tries < 200, "the desktop did not log in");
                Thread.Sleep(tries == 0 ? 0 : 50);
                BlockingCollection<ClientList> lists = new BlockingCollection<ClientList>();
                client.ClientListReceived += (s, e) => lists.Add(e.ClientList);
                client.getClientList(RemoteDesktop.APPLICATION, null);
                target = take(lists).Clients.Values.SingleOrDefault();
            }
            Assert.Equal(ApplicationData.WindowName, target.Description);
            channel = open(client, target.ID, "desktop");
            connection = new TransportserverConnection(channel, "desktop") { ReadTimeout = 10000 };
        }

        private byte[] next(byte id)
        {
            Message message = connection.readMessage(false);
            Assert.NotNull(message);
            Assert.Equal(id, message.messageID);
            return message.data;
        }

        /// <summary>Asks and gives the answer's reply stream: the frames of the same id up to the one without data.</summary>
        private byte[] replyStream(byte id, byte[] data = null)
        {
            Assert.True(connection.sendMessage(id, data));
            List<byte> reply = new List<byte>();
            for (byte[] frame = next(id); frame != null; frame = next(id))
                reply.AddRange(frame);
            return reply.ToArray();
        }

        private static byte[] utf8(string text) => Encoding.UTF8.GetBytes(text);

        [Fact]
        public void DesktopAnswersInfoAndSetupUntilDisconnected()
        {
            connectDesktop();

            Assert.True(connection.sendMessage(DesktopInfoMessage.INFO));
            Assert.Equal(MemoryScreenDesktop.Info, new DesktopInfoMessage(next(DesktopInfoMessage.INFO)));

            var half8 = new DesktopSetupMessage { bitsperpixel = 8, resolution = (int)DesktopSetupMessage.RESOLUTION.HALF };
            Assert.True(connection.sendMessage(DesktopSetupMessage.SETUP, half8.getBuffer()));
            Assert.Equal(half8, new DesktopSetupMessage(next(DesktopSetupMessage.SETUP)));
            // an unsupported depth is not taken: the answer is the setup in force
            Assert.True(connection.sendMessage(DesktopSetupMessage.SETUP, new DesktopSetupMessage { bitsperpixel = 12, resolution = 0 }.getBuffer()));
            Assert.Equal(half8, new DesktopSetupMessage(next(DesktopSetupMessage.SETUP)));

            desktop.disconnect();
            Assert.False(desktop.IsRunning);
            Assert.Equal(-1, channel.Stream.ReadByte());
        }

        [Fact]
        public void DesktopSendsTheScreenAtTheSetResolutionThenTheChangedStrips()
        {
            desktop.Pixels[1] = unchecked((int)0xFFFFFFFF); // not sampled at half resolution
            desktop.Pixels[2] = unchecked((int)0xFFFF0000); // image (1, 0)
            desktop.Pixels[4 * 2] = unchecked((int)0xFF0000FF); // image (0, 1)
            connectDesktop();
            Assert.True(connection.sendMessage(DesktopSetupMessage.SETUP, new DesktopSetupMessage { bitsperpixel = 8, resolution = (int)DesktopSetupMessage.RESOLUTION.HALF }.getBuffer()));
            next(DesktopSetupMessage.SETUP);

            // 2 x 20 pixels, one strip of all rows, RGB332
            byte[] screenshot = replyStream(DesktopMessage.SCREENSHOT);
            Assert.Equal(new byte[] { 2, 0, 20, 0, 0, 0, 20, 0, 0, 0xE0, 0x03, 0 }.Concat(new byte[36]), screenshot);
            Assert.Equal(new ClientMouseMessage { x = 1, y = 15 }, new ClientMouseMessage(next(ClientMouseMessage.MOVE)));

            Assert.Equal(new byte[] { 2, 0, 20, 0 }, replyStream(DesktopMessage.DIFF));
            next(ClientMouseMessage.MOVE);

            desktop.Pixels[4 * 36] = unchecked((int)0xFF0000FF); // image (0, 18): the strip of rows 16 to 19
            Assert.Equal(new byte[] { 2, 0, 20, 0, 16, 0, 4, 0, 0, 0, 0, 0, 0x03, 0, 0, 0 }, replyStream(DesktopMessage.DIFF));
        }

        [Fact]
        public void DesktopListsAndChangesFilesOutsideTheProgramDir()
        {
            string dir = appDir + "-files";
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "a.txt"), "hello");
            try
            {
                connectDesktop();

                string content = Encoding.UTF8.GetString(replyStream(FileTransferContentMessage.GET_DIRECTORY_CONTENT, utf8(dir)));
                Assert.Equal(new[] { "", "D\tsub", "F\ta.txt\t5" }, content.Split('\n').OrderBy(line => line, StringComparer.Ordinal));
                Assert.Equal("sub\n", Encoding.UTF8.GetString(replyStream(FileTransferStructureMessage.GET_DIRECTORY_STRUCTURE, utf8(dir))));
                Assert.Empty(replyStream(FileTransferContentMessage.GET_DIRECTORY_CONTENT, utf8(Path.Combine(dir, "missing"))));

                Func<byte, string, byte> change = (id, paths) =>
                {
                    Assert.True(connection.sendMessage(id, utf8(paths)));
                    return Assert.Single(next(id));
                };
                Assert.Equal(1, change(FileTransferMessage.CREATE_FOLDER, Path.Combine(dir, "new")));
                Assert.True(Directory.Exists(Path.Combine(dir, "new")));
                Assert.Equal(1, change(FileTransferMessage.RENAME_FILE_OR_FOLDER, Path.Combine(dir, "a.txt") + "\n" + Path.Combine(dir, "b.txt")));
                Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "b.txt")));
                Assert.Equal(1, change(FileTransferMessage.DELETE_FILE_OR_FOLDER, Path.Combine(dir, "sub")));
                Assert.False(Directory.Exists(Path.Combine(dir, "sub")));
                Assert.Equal(0, change(FileTransferMessage.RENAME_FILE_OR_FOLDER, Path.Combine(dir, "a.txt") + "\n" + Path.Combine(dir, "c.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>Issue 7: as DeviceContentControl does, a channel "device" to a shared device and detection over it.</summary>
        [Fact]
        public void DetectionFindsAFakeDeviceBehindATransportServerChannel()
        {
            TransportServerControl share = loggedIn("RemoteSTHDevice", "COM3");
            HostFakeConnection device = ConnectionTests.Device(30);
            share.ChannelConnectionHandler += (s, e) =>
            {
                e.Handled = true;
                try
                {
                    // the shared device: the bytes of the channel go to the fake device, its answers back
                    for (int b = e.Channel.Stream.ReadByte(); b != -1; b = e.Channel.Stream.ReadByte())
                    {
                        device.writeBytes(new[] { (byte)b });
                        while (device.available())
                            e.Channel.Stream.WriteByte(device.readByte());
                    }
                }
                catch (IOException)
                {
                }
            };
            TransportServerControl manager = loggedIn("RemoteSTHDevice", "Device Manager");
            var connection = new TransportserverConnection(open(manager, listed(manager).ID, "device"), "COM3");
            var detection = new DeviceDetection(ConnectionTests.DevicesIni);

            Assert.True(detection.search(connection));

            Assert.Equal("false", connection.Info["DEVICE_SINGLEWIRE"]);
            Assert.Equal("R3X", detection.getDeviceTypeInfo().Type);
            Assert.Equal(VersionMessage.GETVERSION, Assert.Single(device.Received).messageID);
        }
    }
}
