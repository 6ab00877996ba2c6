/*
 * Carries one key code as a single unsigned byte. KEY_DOWN and KEY_UP are defined here, but
 * getBuffer writes only keycode, so the payload by itself does not say whether a key went down or
 * up. The buffer constructor, copying and equality follow the other message classes.
 */
using System;
using System.Collections.Generic;

using Plugin.communication;

namespace DeviceManager.remotedesktop.messages {
    public class KeyboardMessage {
        /// <summary>
        /// One byte, for keycode.
        /// </summary>
        public const int SIZE = 1;
        //ActionIDs
        public const byte KEY_DOWN = 50;
        public const byte KEY_UP = 51;

        /// <summary>
        /// Held as int but sent as one unsigned byte.
        /// </summary>
        public int keycode;

        //Constructor
        public KeyboardMessage() { }
        public KeyboardMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public KeyboardMessage(KeyboardMessage obj) {
            fromObject(obj);
        }

        public string getName() {
            return "KeyboardMessage";
        }

        public int getSize() {
            return SIZE;
        }

        public void fromObject(Object obj) {
            if(!(obj is KeyboardMessage))
                throw new Exception("Wrong class type");
            fromObject((KeyboardMessage)obj);
        }

        public void fromObject(KeyboardMessage obj) {
            this.keycode = obj.keycode;
        }

        public void fromBuffer(byte[] buffer, int position) {
            // Example: position 4 in a 4-byte buffer gives 4 + 1 = 5 > 4 and throws.
            if(position + getSize() > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
            this.keycode = NumberConvert.getUInt8(buffer, position);
            position += 1;
        }

        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            // The payload is only the key code; the direction constants are not part of it.
            buffer.AddRange(NumberConvert.toBufferUInt8(this.keycode));
            return buffer.ToArray();
        }

        public override bool Equals(object obj) {
            if(obj is KeyboardMessage)
                return Equals((KeyboardMessage)obj);
            else
                return false;
        }

        public bool Equals(KeyboardMessage obj) {
            if(this.keycode.Equals(obj.keycode))
                return true;
            return false;
        }
        public void setDefaultValues() {
            // Always throws; keycode must be set by hand.
            throw new Exception("No default values available for this message");
        }
    }
}
