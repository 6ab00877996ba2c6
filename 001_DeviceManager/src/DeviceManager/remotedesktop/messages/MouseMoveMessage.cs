/*
 * Carries a pointer position as a fixed 4-byte payload: getBuffer writes x then y as unsigned
 * 16-bit values, and fromBuffer reads them in the same order. The byte layout matches
 * ClientMouseMessage, and only the action-id value differs (70 here). The buffer constructor needs
 * exactly SIZE bytes. Equality compares both coordinates.
 */
using System;
using System.Collections.Generic;

using Plugin.communication;

namespace DeviceManager.remotedesktop.messages {
    public class MouseMoveMessage {
        /// <summary>
        /// 2 bytes for x plus 2 for y.
        /// </summary>
        public const int SIZE = 4;
        //ActionIDs
        public const byte MOVE = 70;

        public int x;
        public int y;

        //Constructor
        public MouseMoveMessage() { }
        public MouseMoveMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public MouseMoveMessage(MouseMoveMessage obj) {
            fromObject(obj);
        }

        public string getName() {
            return "MouseMoveMessage";
        }

        public int getSize() {
            return SIZE;
        }

        public void fromObject(Object obj) {
            if(!(obj is MouseMoveMessage))
                throw new Exception("Wrong class type");
            fromObject((MouseMoveMessage)obj);
        }

        public void fromObject(MouseMoveMessage obj) {
            this.x = obj.x;
            this.y = obj.y;
        }

        public void fromBuffer(byte[] buffer, int position) {
            // Example: position 1 in a 4-byte buffer gives 1 + 4 = 5 > 4 and throws.
            if(position + getSize() > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
            // x is at position and y at position + 2; the increments are local and do not reach
            // the caller.
            this.x = NumberConvert.getUInt16(buffer, position);
            position += 2;
            this.y = NumberConvert.getUInt16(buffer, position);
            position += 2;
        }

        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            // The order must match fromBuffer, or x and y swap on the receiving side.
            buffer.AddRange(NumberConvert.toBufferUInt16(this.x));
            buffer.AddRange(NumberConvert.toBufferUInt16(this.y));
            return buffer.ToArray();
        }

        public override bool Equals(object obj) {
            if(obj is MouseMoveMessage)
                return Equals((MouseMoveMessage)obj);
            else
                return false;
        }

        public bool Equals(MouseMoveMessage obj) {
            if(this.x.Equals(obj.x) && this.y.Equals(obj.y))
                return true;
            return false;
        }
        public void setDefaultValues() {
            // Always throws; set x and y explicitly.
            throw new Exception("No default values available for this message");
        }
    }
}
