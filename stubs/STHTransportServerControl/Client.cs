// Stand-in for the vendor's transport server client library: a client logged in at the transport server,
// and the list of them that TransportServerControl.getClientList delivers.
using System.Collections.Generic;

namespace STHTransportServerControl
{
    public class Client
    {
        public string ID { get; internal set; }
        public string HostName { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
    }

    public class ClientList
    {
        /// <summary>The clients by their ID.</summary>
        public IDictionary<string, Client> Clients { get; } = new Dictionary<string, Client>();
    }
}
