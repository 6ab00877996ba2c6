// Stand-in for the vendor's transport server client library (STHTransportServerControl, VALLATECTransportServerControl,
// STH_TransportServer): logs in at a transport server (stubs/TransportServer), lists the clients of an application and
// opens named channels between clients. Events come on this library's threads; each channel gets its own thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace STHTransportServerControl
{
    public class TransportServerControl
    {
        public enum ConnectionState { CONNECTING, CONNECTED, DISCONNECTED, DISCONNECTED_LOGIN_REJECTED, DISCONNECTED_ERROR }

        public enum ChannelConnectionState { CONNECTED, CLOSED, REJECTED, ERROR }

        public class ConnectionChangedEventArgs : EventArgs
        {
            internal ConnectionChangedEventArgs(ConnectionState state) { State = state; }
            public ConnectionState State { get; }
        }

        public class ClientListEventArgs : EventArgs
        {
            internal ClientListEventArgs(ClientList clientList) { ClientList = clientList; }
            public ClientList ClientList { get; }
        }

        public class ChannelHandlerEventArgs : EventArgs
        {
            internal ChannelHandlerEventArgs(TransportServerChannel channel) { Channel = channel; }
            public TransportServerChannel Channel { get; }
            /// <summary>Set by the handler that takes the channel; the handlers after it are not called.</summary>
            public bool Handled { get; set; }
        }

        public class ChannelConnectionChangedEventArgs : EventArgs
        {
            internal ChannelConnectionChangedEventArgs(TransportServerChannel channel, ChannelConnectionState state)
            {
                Channel = channel;
                State = state;
            }
            public TransportServerChannel Channel { get; }
            public ChannelConnectionState State { get; }
        }

        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        public event EventHandler<ClientListEventArgs> ClientListReceived;
        /// <summary>Raised for every connected channel, the ones this client opened and the ones opened to it, each on
        /// its own thread. The channel stays open until the handler returns.</summary>
        public event EventHandler<ChannelHandlerEventArgs> ChannelConnectionHandler;
        public event EventHandler<ChannelConnectionChangedEventArgs> ChannelConnectionChanged;

        private readonly string server;
        private readonly int port;
        private readonly Dictionary<string, TransportServerChannel> requestedChannels = new Dictionary<string, TransportServerChannel>();
        private volatile TcpClient control;
        private volatile NetworkStream controlStream;

        public TransportServerControl(string server, int port)
        {
            this.server = server;
            this.port = port;
        }

        public ControlData ControlData { get; } = new ControlData();

        public bool Connected => controlStream != null;

        /// <summary>Logs in on a thread of its own; ConnectionChanged tells how it goes.</summary>
        public void connect()
        {
            TcpClient client = new TcpClient();
            control = client;
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(ConnectionState.CONNECTING));
            startThread("TransportServer control", () => run(client));
        }

        public void disconnect()
        {
            TcpClient client = control;
            control = null;
            controlStream = null;
            client?.Close();
        }

        /// <summary>Asks for the other clients of an application (filter: part of their name or description, null for
        /// all); ClientListReceived delivers them.</summary>
        public void getClientList(string application, string filter)
        {
            send("LIST", application, filter);
        }

        /// <summary>Opens channel channelName to the client clientId. ChannelConnectionHandler delivers it (with this
        /// customId) once the target has taken it; ChannelConnectionChanged tells REJECTED or ERROR otherwise.</summary>
        public void connectChannel(string clientId, string channelName, string customId)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (requestedChannels)
            {
                requestedChannels.Add(token, new TransportServerChannel(clientId, channelName, customId));
            }
            try
            {
                send("CHANNEL", token, clientId, channelName, customId);
            }
            catch
            {
                takeRequestedChannel(token);
                throw;
            }
        }

        private void send(params string[] fields)
        {
            NetworkStream stream = controlStream;
            if (stream == null)
                throw new InvalidOperationException("Not connected to the transport server");
            LineProtocol.write(stream, fields);
        }

        private void run(TcpClient client)
        {
            ConnectionState end = ConnectionState.DISCONNECTED_ERROR;
            try
            {
                client.Connect(server, port);
                NetworkStream stream = client.GetStream();
                LineProtocol.write(stream, "LOGIN", ControlData.Application, ControlData.Description, ControlData.UserName,
                    ControlData.Password, Environment.MachineName);
                string[] reply = LineProtocol.read(stream);
                if (reply?[0] == "REJECTED")
                    end = ConnectionState.DISCONNECTED_LOGIN_REJECTED;
                if (reply?[0] != "OK" || control != client)
                    return;

                controlStream = stream;
                end = ConnectionState.DISCONNECTED;
                ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(ConnectionState.CONNECTED));

                for (string[] line = LineProtocol.read(stream); line != null; line = LineProtocol.read(stream))
                {
                    received(line);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
            }
            finally
            {
                if (control == client)
                {
                    control = null;
                    controlStream = null;
                }
                client.Close();
                ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(end));
            }
        }

        private void received(string[] line)
        {
            switch (line[0])
            {
                case "CLIENTS":
                    ClientList list = new ClientList();
                    for (int i = 1; i + 3 < line.Length; i += 4)
                    {
                        list.Clients[line[i]] = new Client { ID = line[i], HostName = line[i + 1], Name = line[i + 2], Description = line[i + 3] };
                    }
                    ClientListReceived?.Invoke(this, new ClientListEventArgs(list));
                    break;
                case "INCOMING":
                    TransportServerChannel incoming = new TransportServerChannel(line[2], line[3], line[4]);
                    startThread("TransportServer channel " + incoming.ChannelName, () => runChannel(line[1], incoming));
                    break;
                case "OPENED":
                    TransportServerChannel opened = takeRequestedChannel(line[1]);
                    startThread("TransportServer channel " + opened.ChannelName, () => runChannel(line[1], opened));
                    break;
                case "REJECTED":
                    channelChanged(takeRequestedChannel(line[1]), ChannelConnectionState.REJECTED);
                    break;
            }
        }

        /// <summary>Joins the channel at the server, hands it to the handlers and closes it when they return.</summary>
        private void runChannel(string token, TransportServerChannel channel)
        {
            TcpClient connection = new TcpClient();
            try
            {
                connection.Connect(server, port);
                NetworkStream stream = connection.GetStream();
                LineProtocol.write(stream, "JOIN", token);
                if (LineProtocol.read(stream)?[0] != "OK")
                    throw new IOException("The transport server did not connect the channel");
                channel.Stream = stream;
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException)
            {
                connection.Close();
                channelChanged(channel, ChannelConnectionState.ERROR);
                return;
            }

            try
            {
                channelChanged(channel, ChannelConnectionState.CONNECTED);
                ChannelHandlerEventArgs args = new ChannelHandlerEventArgs(channel);
                foreach (Delegate handler in ChannelConnectionHandler?.GetInvocationList() ?? new Delegate[0])
                {
                    ((EventHandler<ChannelHandlerEventArgs>)handler)(this, args);
                    if (args.Handled)
                        break;
                }
            }
            finally
            {
                connection.Close();
                channelChanged(channel, ChannelConnectionState.CLOSED);
            }
        }

        private TransportServerChannel takeRequestedChannel(string token)
        {
            lock (requestedChannels)
            {
                requestedChannels.TryGetValue(token, out TransportServerChannel channel);
                requestedChannels.Remove(token);
                return channel;
            }
        }

        private void channelChanged(TransportServerChannel channel, ChannelConnectionState state)
        {
            ChannelConnectionChanged?.Invoke(this, new ChannelConnectionChangedEventArgs(channel, state));
        }

        private static void startThread(string name, ThreadStart start)
        {
            new Thread(start) { Name = name, IsBackground = true }.Start();
        }
    }
}
