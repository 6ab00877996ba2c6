using System;

namespace OnlineUpdate.tool
{
    public class HTTPEventArgs : EventArgs
    {
        public HTTPEventArgs(long bytesReceived, long totalBytes)
        {
            this.BytesReceived = bytesReceived;
            this.TotalBytes = totalBytes;
        }

        public long BytesReceived { get; private set; }

        // -1 when the server does not send the length
        public long TotalBytes { get; private set; }

        // set by a handler to stop the transfer
        public bool Cancel { get; set; }
    }
}
