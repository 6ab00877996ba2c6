// Stand-in for the vendor's transport server, which cannot be had: a small relay that logs clients in, lists the
// clients of an application and pairs a channel request with its target client. A channel is a TCP connection of
// each end to the relay (JOIN token); the relay splices the two, so the bytes flow both ways.
// The line protocol is in stubs/STHTransportServerControl/LineProtocol.cs.
using STHTransportServerControl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TransportServer
{
    public class Relay
    {
        /// <summary>How long the first end of a channel waits for the other one.</summary>
        private const int CHANNEL_PAIR_TIMEOUT = 10000; // Milliseconds

        private class Session
        {
            public string ID, Application, Description, Name, HostName;
            public NetworkStream Stream;
        }

        private class PendingChannel
        {
            public TcpClient First, Second;
            public readonly ManualResetEventSlim Paired = new ManualResetEventSlim(false);
        }

        private readonly TcpListener listener;
        private readonly IDictionary<string, string> users;
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, PendingChannel> pendingChannels = new Dictionary<string, PendingChannel>();

        /// <param name="users">passwords by user name</param>
        public Relay(IPAddress address, int port, IDictionary<string, string> users)
        {
            listener = new TcpListener(address, port);
            this.users = users;
        }

        /// <summary>The port it listens on (the one chosen when it was started on port 0).</summary>
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            startThread(() =>
            {
                try
                {
                    for (; ;)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        startThread(() => serve(client));
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    // stopped
                }
            });
        }

        public void Stop()
        {
            listener.Stop();
            lock (sessions)
            {
                foreach (Session session in sessions.Values)
                {
                    session.Stream.Close();
                }
            }
        }

        private void serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                string[] line = LineProtocol.read(stream);
                if (line?[0] == "JOIN")
                {
                    join(client, line[1]);
                    return;
                }
                if (line?[0] != "LOGIN" || line.Length < 6 || !users.TryGetValue(line[3], out string password) || password != line[4])
                {
                    LineProtocol.write(stream, "REJECTED");
                    client.Close();
                    return;
                }

                Session session = new Session { ID = Guid.NewGuid().ToString("N"), Application = line[1], Description = line[2], Name = line[3], HostName = line[5], Stream = stream };
                lock (sessions)
                {
                    sessions.Add(session.ID, session);
                }
                try
                {
                    LineProtocol.write(stream, "OK", session.ID);
                    for (line = LineProtocol.read(stream); line != null; line = LineProtocol.read(stream))
                    {
                        received(session, line);
                    }
                }
                finally
                {
                    lock (sessions)
                    {
                        sessions.Remove(session.ID);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            client.Close();
        }

        private void received(Session session, string[] line)
        {
            if (line[0] == "LIST")
            {
                List<string> reply = new List<string> { "CLIENTS" };
                lock (sessions)
                {
                    foreach (Session other in sessions.Values.Where(s => s != session && s.Application == line[1] && matches(s, line[2])))
                    {
                        reply.AddRange(new[] { other.ID, other.HostName, other.Name, other.Description });
                    }
                }
                LineProtocol.write(session.Stream, reply.ToArray());
            }
            else if (line[0] == "CHANNEL")
            {
                string token = line[1];
                Session target;
                lock (sessions)
                {
                    sessions.TryGetValue(line[2], out target);
                }
                if (target == null || target == session)
                {
                    LineProtocol.write(session.Stream, "REJECTED", token);
                    return;
                }
                lock (pendingChannels)
                {
                    pendingChannels[token] = new PendingChannel();
                }
                try
                {
                    LineProtocol.write(target.Stream, "INCOMING", token, session.ID, line[3], line[4]);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    // the target is gone: the opener's end waits for it in vain and gets ERROR
                }
                LineProtocol.write(session.Stream, "OPENED", token);
            }
        }

        private static bool matches(Session session, string filter)
        {
            return filter == "" || new[] { session.HostName, session.Name, session.Description }.Any(s => s.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>One end of a channel has come: the first waits for the other, the second splices the two.</summary>
        private void join(TcpClient client, string token)
        {
            PendingChannel channel;
            bool first = false;
            lock (pendingChannels)
            {
                if (pendingChannels.TryGetValue(token, out channel))
                {
                    first = channel.First == null;
                    if (first)
                    {
                        channel.First = client;
                    }
                    else
                    {
                        channel.Second = client;
                        pendingChannels.Remove(token);
                    }
                }
            }

            if (channel == null)
            {
                LineProtocol.write(client.GetStream(), "REJECTED");
                client.Close();
                return;
            }

            if (first)
            {
                if (channel.Paired.Wait(CHANNEL_PAIR_TIMEOUT))
                    return;
                lock (pendingChannels)
                {
                    if (channel.Second != null)
                        return;
                    pendingChannels.Remove(token);
                }
                LineProtocol.write(client.GetStream(), "ERROR");
                client.Close();
                return;
            }

            channel.Paired.Set();
            NetworkStream[] streams = { channel.First.GetStream(), client.GetStream() };
            Socket[] sockets = { channel.First.Client, client.Client };
            LineProtocol.write(streams[0], "OK");
            LineProtocol.write(streams[1], "OK");
            int open = 2;
            Action<int> pump = from =>
            {
                try
                {
                    streams[from].CopyTo(streams[1 - from]);
                    sockets[1 - from].Shutdown(SocketShutdown.Send);
                }
                catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
                {
                    open = 1; // a broken end closes both
                }
                if (Interlocked.Decrement(ref open) <= 0)
                {
                    sockets[0].Close();
                    sockets[1].Close();
                }
            };
            startThread(() => pump(0));
            pump(1);
        }

        private static void startThread(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }
    }
}
