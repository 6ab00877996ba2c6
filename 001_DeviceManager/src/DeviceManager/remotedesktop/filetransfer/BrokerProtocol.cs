/*
 * Defines the operations, request and response shapes for a file-transfer broker, plus a framing
 * layer that moves strings over a stream as a 4-byte length followed by UTF-8 bytes. writeMessage
 * and readMessage mirror each other: the writer sends the byte count, then the payload, then
 * flushes. The reader reads the 4-byte prefix, rejects a length that is zero, negative or above
 * the cap, and then reads exactly that many bytes. In readMessage, a rejected length gives the
 * same null as a closed stream.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;

namespace DeviceManager.remotedesktop.filetransfer {
    /// <summary>
    /// Operations supported by the file-transfer broker.
    /// The broker only performs fixed, bounded operations of this set
    /// and only inside the program directory (see FileBrokerServer).
    /// </summary>
    internal enum BrokerOp {
        CreateFolder,
        Delete,
        Rename,
        UploadInit,
        UploadChunk,
        Shutdown
    }

    internal class BrokerRequest {
        public BrokerOp Op { get; set; }
        public string Path { get; set; }
        public string Path2 { get; set; }
        public string Id { get; set; }
        public string DataBase64 { get; set; }
        public bool Finished { get; set; }
    }

    internal class BrokerResponse {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Length-prefixed JSON protocol over a named pipe.
    /// </summary>
    internal static class BrokerPipe {
        /// <summary>
        /// Cap of 64 * 1024 * 1024 = 67,108,864 bytes, checked before the read buffer is allocated,
        /// so a corrupt prefix cannot request a huge array.
        /// </summary>
        private const int MAX_MESSAGE = 64 * 1024 * 1024;

        public static void writeMessage(Stream stream, string json) {
            byte[] data = Encoding.UTF8.GetBytes(json);
            // BitConverter uses the machine's byte order, so both ends must match; readMessage
            // decodes with BitConverter.ToInt32 for the same reason. The prefix counts UTF-8
            // bytes, not characters: "é" is one character but two bytes.
            byte[] length = BitConverter.GetBytes(data.Length);
            stream.Write(length, 0, 4);
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        /// <summary>
        /// Returns null when the connection is closed.
        /// </summary>
        public static string readMessage(Stream stream) {
            byte[] length = readExactly(stream, 4);
            if(length == null) {
                return null;
            }
            int size = BitConverter.ToInt32(length, 0);
            // A prefix that decodes to 0 or -1 returns null, exactly like a closed pipe, so the
            // caller sees a malformed frame as the end of the connection.
            if(size <= 0 || size > MAX_MESSAGE) {
                return null;
            }
            byte[] data = readExactly(stream, size);
            if(data == null) {
                return null;
            }
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than requested; if the stream ends
        /// first (Read returns 0), any partial data is dropped and null is returned.
        /// </summary>
        private static byte[] readExactly(Stream stream, int count) {
            byte[] buffer = new byte[count];
            int offset = 0;
            while(offset < count) {
                int read = stream.Read(buffer, offset, count - offset);
                if(read <= 0) {
                    return null;
                }
                offset += read;
            }
            return buffer;
        }
    }
}
