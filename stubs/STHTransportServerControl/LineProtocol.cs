// Stand-in for the vendor's transport server protocol: the plain line protocol between
// stubs/STHTransportServerControl and stubs/TransportServer (both compile this file).
// A line is fields separated by one space, each field URI-escaped, ended by '\n'.
//   control connection: LOGIN app description user password host -> OK id | REJECTED
//                       LIST app filter -> CLIENTS (id host name description)*
//                       CHANNEL token target channelName customId -> OPENED token | REJECTED token,
//                       and to the target: INCOMING token fromId channelName customId
//   channel connection: JOIN token -> OK | REJECTED | ERROR, then the raw bytes of the channel
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace STHTransportServerControl
{
    internal static class LineProtocol
    {
        public static void write(Stream stream, params string[] fields)
        {
            byte[] line = Encoding.UTF8.GetBytes(string.Join(" ", fields.Select(f => Uri.EscapeDataString(f ?? ""))) + "\n");
            lock (stream)
            {
                stream.Write(line, 0, line.Length);
            }
        }

        /// <summary>Reads one line byte by byte, so nothing after it is taken from the stream; null at its end.</summary>
        public static string[] read(Stream stream)
        {
            MemoryStream line = new MemoryStream();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                    return null;
                line.WriteByte((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray()).Split(' ').Select(Uri.UnescapeDataString).ToArray();
        }
    }
}
