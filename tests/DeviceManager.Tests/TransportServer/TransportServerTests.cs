using STHTransportServerControl;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using TransportServer;
using Xunit;
using static STHTransportServerControl.TransportServerControl;

namespace DeviceManager.Tests.Transport
{
    /// <summary>The transport server client library against the relay stand-in on loopback.</summary>
    public class TransportServerTests : IDisposable
    {
        private const int TIMEOUT = 10000; // Milliseconds

        private readonly Relay relay = new Relay(IPAddress.Loopback, 0, new Dictionary<string, string> { { "user", "secret" } });
        private readonly List<TransportServerControl> controls = new List<TransportServerControl>();

        public TransportServerTests()
        {
            relay.Start();
        }

        public void Dispose()
        {
            controls.ForEach(c => c.disconnect());
            relay.Stop();
        }

        [Fact]
        public void ListsTheOtherClientsOfItsApplication()
        {
            loggedIn("RemoteSTHDevice", "COM3");
            loggedIn("RemoteDesktop", "another application");
            TransportServerControl manager = loggedIn("RemoteSTHDevice", "Device Manager");

            Client client = listed(manager);

            Assert.Equal("COM3", client.Description);
            Assert.Equal("user", client.Name);
            Assert.Equal(Environment.MachineName, client.HostName);
        }

        [Fact]
        public void ChannelCarriesBytesBothWaysUntilTheTargetsHandlerReturns()
        {
            TransportServerControl share = loggedIn("RemoteSTHDevice", "COM3");
            TransportServerControl manager = loggedIn("RemoteSTHDevice", "Device Manager");
            string shareID = listed(manager).ID;

            // the target answers "ping" and then holds the channel until released
            BlockingCollection<string> targetReceived = new BlockingCollection<string>();
            ManualResetEventSlim release = new ManualResetEventSlim(false);
            TransportServerChannel targetChannel = null;
            share.ChannelConnectionHandler += (s, e) =>
            {
                e.Handled = true;
                targetChannel = e.Channel;
                try
                {
                    e.Channel.Stream.ReadTimeout = TIMEOUT;
                    targetReceived.Add(readText(e.Channel.Stream, 4));
                    writeText(e.Channel.Stream, "pong");
                    targetReceived.Add(readText(e.Channel.Stream, 4));
                    release.Wait(TIMEOUT);
                }
                catch (IOException)
                {
                }
            };

            // the opener gets its channel through the same event, as DeviceContentControl does
            BlockingCollection<TransportServerChannel> opened = new BlockingCollection<TransportServerChannel>();
            ManualResetEventSlim done = new ManualResetEventSlim(false);
            manager.ChannelConnectionHandler += (s, e) =>
            {
                e.Handled = true;
                opened.Add(e.Channel);
                done.Wait(TIMEOUT);
            };
            manager.connectChannel(shareID, "device", "request-1");

            TransportServerChannel channel = take(opened);
            Assert.Equal(new[] { shareID, "device", "request-1" }, new[] { channel.ClientID, channel.ChannelName, channel.CustomID });
            channel.Stream.ReadTimeout = TIMEOUT;
            writeText(channel.Stream, "ping");
            Assert.Equal("pong", readText(channel.Stream, 4));
            writeText(channel.Stream, "more");
            Assert.Equal(new[] { "ping", "more" }, new[] { take(targetReceived), take(targetReceived) });
            Assert.Equal(new[] { "device", "request-1" }, new[] { targetChannel.ChannelName, targetChannel.CustomID });

            release.Set();
            Assert.Equal(-1, channel.Stream.ReadByte());
            done.Set();
        }

        [Fact]
        public void WrongPasswordOrUnknownTargetIsRejected()
        {
            TransportServerControl intruder = new TransportServerControl("127.0.0.1", relay.Port);
            intruder.ControlData.Application = "RemoteSTHDevice";
            intruder.ControlData.UserName = "user";
            intruder.ControlData.Password = "wrong";
            Assert.Equal(ConnectionState.DISCONNECTED_LOGIN_REJECTED, connect(intruder));
            Assert.False(intruder.Connected);

            TransportServerControl manager = loggedIn("RemoteSTHDevice", "Device Manager");
            BlockingCollection<ChannelConnectionChangedEventArgs> changes = new BlockingCollection<ChannelConnectionChangedEventArgs>();
            manager.ChannelConnectionChanged += (s, e) => changes.Add(e);
            manager.connectChannel("nobody", "device", "request-2");

            ChannelConnectionChangedEventArgs change = take(changes);
            Assert.Equal(ChannelConnectionState.REJECTED, change.State);
            Assert.Equal("request-2", change.Channel.CustomID);
        }

        private TransportServerControl loggedIn(string application, string description)
        {
            return loggedIn(relay, controls, application, description);
        }

        /// <summary>A client logged in as user at the relay; controls takes it, to disconnect it at the end.</summary>
        internal static TransportServerControl loggedIn(Relay relay, List<TransportServerControl> controls, string application, string description)
        {
            TransportServerControl control = new TransportServerControl("127.0.0.1", relay.Port);
            control.ControlData.Application = application;
            control.ControlData.Description = description;
            control.ControlData.UserName = "user";
            control.ControlData.Password = "secret";
            controls.Add(control);
            Assert.Equal(ConnectionState.CONNECTED, connect(control));
            return control;
        }

        /// <summary>Connects and gives the first state after CONNECTING.</summary>
        internal static ConnectionState connect(TransportServerControl control)
        {
            BlockingCollection<ConnectionState> states = new BlockingCollection<ConnectionState>();
            control.ConnectionChanged += (s, e) => states.Add(e.State);
            control.connect();
            ConnectionState state;
            while ((state = take(states)) == ConnectionState.CONNECTING)
            {
            }
            return state;
        }

        /// <summary>The one client that the manager's application lists.</summary>
        internal static Client listed(TransportServerControl manager)
        {
            BlockingCollection<ClientList> lists = new BlockingCollection<ClientList>();
            manager.ClientListReceived += (s, e) => lists.Add(e.ClientList);
            manager.getClientList(manager.ControlData.Application, null);
            KeyValuePair<string, Client> entry = Assert.Single(take(lists).Clients);
            Assert.Equal(entry.Key, entry.Value.ID);
            return entry.Value;
        }

        internal static T take<T>(BlockingCollection<T> events)
        {
            Assert.True(events.TryTake(out T item, TIMEOUT));
            return item;
        }

        private static void writeText(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string readText(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int n = 0; n < count;)
            {
                int read = stream.Read(bytes, n, count - n);
                if (read <= 0)
                    throw new EndOfStreamException();
                n += read;
            }
            return Encoding.ASCII.GetString(bytes);
        }
    }
}
