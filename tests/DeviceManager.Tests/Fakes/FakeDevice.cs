using Plugin.communication;
using Plugin.device;
using System;
using System.Collections.Generic;
using System.Threading;

namespace DeviceManager.Tests.Fakes
{
    /// <summary>
    /// The device end of an IDeviceCommunication: it takes apart the frames the host writes
    /// (0xCB, id, length low/high, CRC, data) and queues the bytes its answer functions give back.
    /// </summary>
    public class FakeDevice : IDeviceCommunication
    {
        private readonly Queue<byte> incoming = new Queue<byte>();
        private readonly List<byte> pending = new List<byte>();
        private readonly MessageCoder coder;

        /// <summary>Frames the host sent, in order.</summary>
        public readonly List<Message> Received = new List<Message>();
        /// <summary>Every byte the host wrote.</summary>
        public readonly List<byte> Written = new List<byte>();
        /// <summary>Bytes to send back for a frame (null: stay silent).</summary>
        public Func<Message, byte[]> Answer;
        /// <summary>Bytes to send back for a byte written outside a frame, such as the 'v' probe.</summary>
        public Func<byte, byte[]> AnswerRaw;

        public FakeDevice(Func<Message, byte[]> answer = null)
        {
            Answer = answer;
            coder = new MessageCoder(this);
            ReadTimeout = 100;
        }

        /// <summary>A frame as the device firmware writes it.</summary>
        public static byte[] Frame(byte id, byte[] data = null)
        {
            int length = data == null ? 0 : data.Length;
            List<byte> frame = new List<byte> { 0xCB, id, (byte)(length & 0xFF), (byte)(length >> 8), 0 };
            if (data != null) frame.AddRange(data);
            frame[4] = IButtonCRC.getCRC(frame.ToArray());
            return frame.ToArray();
        }

        public void Queue(byte[] bytes)
        {
            lock (incoming)
            {
                foreach (byte b in bytes) incoming.Enqueue(b);
                Monitor.PulseAll(incoming);
            }
        }

        public bool writeBytes(byte[] buffer)
        {
            lock (pending)
            {
                Written.AddRange(buffer);
                pending.AddRange(buffer);
                while (pending.Count > 0)
                {
                    if (pending[0] != Message.HEADERSYNC)
                    {
                        byte raw = pending[0];
                        pending.RemoveAt(0);
                        if (AnswerRaw != null) Queue(AnswerRaw(raw) ?? new byte[0]);
                        continue;
                    }
                    if (pending.Count < 5) break;
                    int length = pending[2] | (pending[3] << 8);
                    if (pending.Count < 5 + length) break;
                    Message message = new Message { messageID = pending[1] };
                    if (length > 0) message.data = pending.GetRange(5, length).ToArray();
                    pending.RemoveRange(0, 5 + length);
                    Received.Add(message);
                    if (Answer != null) Queue(Answer(message) ?? new byte[0]);
                }
            }
            return true;
        }

        public bool available()
        {
            lock (incoming) return incoming.Count > 0;
        }

        public byte readByte()
        {
            lock (incoming)
            {
                DateTime end = DateTime.Now.AddMilliseconds(ReadTimeout);
                while (incoming.Count == 0)
                {
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero) throw new TimeoutException("no data from device");
                    Monitor.Wait(incoming, left);
                }
                return incoming.Dequeue();
            }
        }

        public Dictionary<string, string> Info { get; } = new Dictionary<string, string> { { "DEVICE_TYPE", "FAKE" } };
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public Message sendMessageAndReceive(byte messageID, byte[] data = null, bool retry = true) => coder.sendMessageAndReceive(messageID, data, retry);
        public bool sendMessage(byte messageID, byte[] data = null) => coder.sendMessage(messageID, data);
        public Message readMessage(bool retry = true) => coder.readMessage(retry);
        public void close() { }
        public event EventHandler RequestClose;
    }
}
