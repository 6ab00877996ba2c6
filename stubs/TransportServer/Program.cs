// Stand-in for the vendor's transport server, which cannot be had: starts the relay (Relay.cs) from the command line.
//   TransportServer [-port=N] user:password [user:password ...]
// It listens on 127.0.0.1; port 0 (the default) takes a free port, which it prints.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace TransportServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            Dictionary<string, string> users = new Dictionary<string, string>();
            foreach (string arg in args)
            {
                int colon = arg.IndexOf(':');
                if (arg.StartsWith("-port="))
                    port = int.Parse(arg.Substring(6));
                else if (colon > 0)
                    users[arg.Substring(0, colon)] = arg.Substring(colon + 1);
                else
                {
                    Console.Error.WriteLine("usage: TransportServer [-port=N] user:password [user:password ...]");
                    return 1;
                }
            }

            Relay relay = new Relay(IPAddress.Loopback, port, users);
            relay.Start();
            Console.WriteLine("Transport server listening on " + IPAddress.Loopback + ":" + relay.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
