using Plugin.communication;
using System.Collections.Generic;

namespace DeviceManager.communication {
    /// <summary>
    /// Header of a message for a device behind a daisy chain (DaisyChainConnection): the wrapped message's data follows it.
    /// </summary>
    public class DaisyChainMessage {
        public const int SIZE = 4;



        // The message id of a daisy chain message; 0xDC is used by no other message.
        public static byte DAISYCHAINMESSAGE = 0xDC;
        public int daisyid;
        public int messageid;
        public int messagedatasize;

        public DaisyChainMessage() {}

        public int getSize() {
            return SIZE;
        }

        public string getName() {
            return "DaisyChainMessage";
        }

        public void fromBuffer(byte[] buffer, int position = 0) {
            if(position + getSize() > buffer.Length) throw new System.Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");

            daisyid = NumberConvert.getUInt8(buffer, position);
            position += 1;
            messageid = NumberConvert.getUInt8(buffer, position);
            position += 1;
            messagedatasize = NumberConvert.getUInt16(buffer, position);
            position += 2;
        }

        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(NumberConvert.toBufferUInt8(daisyid));
            buffer.AddRange(NumberConvert.toBufferUInt8(messageid));
            buffer.AddRange(NumberConvert.toBufferUInt16(messagedatasize));
            return buffer.ToArray();
        }
    }
}
