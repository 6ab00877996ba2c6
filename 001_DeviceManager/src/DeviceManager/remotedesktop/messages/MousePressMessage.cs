/*
 * Carries one mouse-button code as a single unsigned byte. The nested BUTTON enum numbers LEFT,
 * RIGHT and MIDDLE from 1, and the field is a plain int. PRESSED and UNPRESSED are defined here
 * but are not written into the payload.
 */
using System;
using System.Collections.Generic;

using Plugin.communication;

namespace DeviceManager.remotedesktop.messages {
    public class MousePressMessage {
        public const int SIZE = 1;

        /// <summary>
        /// Stored by casting, e.g. (int)BUTTON.RIGHT = 2; a default-constructed message holds 0,
        /// which matches no member.
        /// </summary>
        public enum BUTTON {
            LEFT = 1,
            RIGHT = 2,
            MIDDLE = 3
        }

        //ActionIDs
        public const byte PRESSED = 71;
        public const byte UNPRESSED = 72;

        /// <summary>
        /// Held as int and sent as one unsigned byte.
        /// </summary>
        public int button;

        //Constructor
        public MousePressMessage() { }
        public MousePressMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public MousePressMessage(MousePressMessage obj) {
            fromObject(obj);
        }

        public string getName() {
            return "MousePressMessage";
        }

        public int getSize() {
            return SIZE;
        }

        public void fromObject(Object obj) {
            if(!(obj is MousePressMessage))
                throw new Exception("Wrong class type");
            fromObject((MousePressMessage)obj);
        }

        public void fromObject(MousePressMessage obj) {
            this.button = obj.button;
        }

        public void fromBuffer(byte[] buffer, int position) {
            // Example: position 0 in an empty buffer gives 0 + 1 = 1 > 0 and throws.
            if(position + getSize() > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
            // The value is stored without checking it against BUTTON, so 7 is accepted as readily
            // as 1.
            this.button = NumberConvert.getUInt8(buffer, position);
            position += 1;
        }

        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            // Only the button code is sent; whether it was pressed or released is not part of the
            // bytes.
            buffer.AddRange(NumberConvert.toBufferUInt8(this.button));
            return buffer.ToArray();
        }

        public override bool Equals(object obj) {
            if(obj is MousePressMessage)
                return Equals((MousePressMessage)obj);
            else
                return false;
        }

        public bool Equals(MousePressMessage obj) {
            // Compares raw ints, so (int)BUTTON.LEFT equals a button read back as 1.
            if(this.button.Equals(obj.button))
                return true;
            return false;
        }
        public void setDefaultValues() {
            // Always throws; button must be set explicitly.
            throw new Exception("No default values available for this message");
        }
    }
}
