/*
 * Carries one scroll amount in a 2-byte payload. It is written with NumberConvert.toBufferInt16
 * and read with getInt16, which differs from the UInt16 converters that the coordinate messages
 * use. The buffer constructor, copying and equality follow the other message classes.
 */
using System;
using System.Collections.Generic;

using Plugin.communication;

namespace DeviceManager.remotedesktop.messages {
    public class MouseWheelMessage {
        /// <summary>
        /// Two bytes, for scroll.
        /// </summary>
        public const int SIZE = 2;
        //ActionIDs
        public const byte WHEEL = 73;

        public int scroll;

        //Constructor
        public MouseWheelMessage() { }
        public MouseWheelMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public MouseWheelMessage(MouseWheelMessage obj) {
            fromObject(obj);
        }

        public string getName() {
            return "MouseWheelMessage";
        }

        public int getSize() {
            return SIZE;
        }

        public void fromObject(Object obj) {
            if(!(obj is MouseWheelMessage))
                throw new Exception("Wrong class type");
            fromObject((MouseWheelMessage)obj);
        }

        public void fromObject(MouseWheelMessage obj) {
            this.scroll = obj.scroll;
        }

        public void fromBuffer(byte[] buffer, int position) {
            // Example: position 1 in a 2-byte buffer gives 1 + 2 = 3 > 2 and throws.
            if(position + getSize() > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
            // The increment is local; a caller reading further must advance by getSize() itself.
            this.scroll = NumberConvert.getInt16(buffer, position);
            position += 2;
        }

        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            // The writer must use the same signed converter as fromBuffer so the value survives
            // the round trip.
            buffer.AddRange(NumberConvert.toBufferInt16(this.scroll));
            return buffer.ToArray();
        }

        public override bool Equals(object obj) {
            if(obj is MouseWheelMessage)
                return Equals((MouseWheelMessage)obj);
            else
                return false;
        }

        public bool Equals(MouseWheelMessage obj) {
            if(this.scroll.Equals(obj.scroll))
                return true;
            return false;
        }
        public void setDefaultValues() {
            // Always throws; scroll must be set by hand.
            throw new Exception("No default values available for this message");
        }
    }
}
