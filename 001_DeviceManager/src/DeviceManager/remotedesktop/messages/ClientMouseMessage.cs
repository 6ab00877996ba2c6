/*
 * Carries an x/y pair as a fixed 4-byte payload: getBuffer writes x then y as two unsigned 16-bit
 * values, and fromBuffer reads them back in the same order. The byte-array constructor demands
 * exactly SIZE bytes. fromBuffer accepts any buffer with SIZE bytes available after position. The
 * copy method and equality use only the two coordinates.
 */
using System;
using System.Collections.Generic;

using Plugin.communication;

namespace DeviceManager.remotedesktop.messages {
    public class ClientMouseMessage {
        /// <summary>
        /// Must equal what getBuffer emits: 2 bytes for x plus 2 for y.
        /// </summary>
        public const int SIZE = 4;
        //ActionIDs
        public const byte MOVE = 100;

        public int x;
        public int y;

        //Constructor
        public ClientMouseMessage() { }
        public ClientMouseMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public ClientMouseMessage(ClientMouseMessage obj) {
            fromObject(obj);
        }

        public string getName() {
            return "ClientMouseMessage";
        }

        public int getSize() {
            return SIZE;
        }

        public void fromObject(Object obj) {
            if(!(obj is ClientMouseMessage))
                throw new Exception("Wrong class type");
            fromObject((ClientMouseMessage)obj);
        }

        public void fromObject(ClientMouseMessage obj) {
            this.x = obj.x;
            this.y = obj.y;
        }

        public void fromBuffer(byte[] buffer, int position) {
            // Example: position 3 in a 6-byte buffer gives 3 + 4 = 7 > 6, so it throws before any
            // read.
            if(position + getSize() > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
            this.x = NumberConvert.getUInt16(buffer, position);
            // position is a by-value parameter, so these increments stay local; a caller walking a
            // buffer must add getSize() itself.
            position += 2;
            this.y = NumberConvert.getUInt16(buffer, position);
            position += 2;
        }

        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            // x must come before y here because fromBuffer reads them in that order.
            buffer.AddRange(NumberConvert.toBufferUInt16(this.x));
            buffer.AddRange(NumberConvert.toBufferUInt16(this.y));
            return buffer.ToArray();
        }

        public override bool Equals(object obj) {
            if(obj is ClientMouseMessage)
                return Equals((ClientMouseMessage)obj);
            else
                return false;
        }

        public bool Equals(ClientMouseMessage obj) {
            if(this.x.Equals(obj.x) && this.y.Equals(obj.y))
                return true;
            return false;
        }
        public void setDefaultValues() {
            // Always throws, so callers must set x and y explicitly.
            throw new Exception("No default values available for this message");
        }
    }
}
