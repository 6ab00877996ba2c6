// Stand-in for the vendor's transport server client library: an open channel between two clients.
using System.Net.Sockets;

namespace STHTransportServerControl
{
    public class TransportServerChannel
    {
        internal TransportServerChannel(string clientID, string channelName, string customID)
        {
            ClientID = clientID;
            ChannelName = channelName;
            CustomID = customID;
        }

        /// <summary>The bytes of the channel, both ways; null until it is connected.</summary>
        public NetworkStream Stream { get; internal set; }

        /// <summary>The other end: the target for the client that opened it, the opener for the target.</summary>
        public string ClientID { get; }
        public string ChannelName { get; }
        /// <summary>The opener's own ID for this channel, handed to both ends.</summary>
        public string CustomID { get; }
    }
}
