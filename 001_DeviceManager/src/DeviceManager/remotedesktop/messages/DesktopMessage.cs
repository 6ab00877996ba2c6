/*
 * A message with an empty payload: SIZE is 0, getBuffer returns an empty array and fromBuffer
 * reads nothing. The class has only two action-id constants and no fields. Any two instances
 * compare equal.
 */
using System;
using System.Collections.Generic;

using Plugin.communication;

namespace DeviceManager.remotedesktop.messages {
    public class DesktopMessage {
        public const int SIZE = 0;
        //ActionIDs
        public const byte SCREENSHOT = 11;
        public const byte DIFF = 12;

        //Constructor
        public DesktopMessage() { }
        public DesktopMessage(byte[] buffer) {
            // Only a zero-length array passes; any array with bytes in it throws.
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public DesktopMessage(DesktopMessage obj) {
            fromObject(obj);
        }

        public string getName() {
            return "DesktopMessage";
        }

        public int getSize() {
            return SIZE;
        }

        public void fromObject(Object obj) {
            if(!(obj is DesktopMessage))
                throw new Exception("Wrong class type");
            fromObject((DesktopMessage)obj);
        }

        public void fromObject(DesktopMessage obj) {
        }

        public void fromBuffer(byte[] buffer, int position) {
            // With SIZE 0, this throws only when position is past the end, e.g. position 5 with a
            // 4-byte buffer.
            if(position + getSize() > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
        }

        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            return buffer.ToArray();
        }

        public override bool Equals(object obj) {
            if(obj is DesktopMessage)
                return Equals((DesktopMessage)obj);
            else
                return false;
        }

        public bool Equals(DesktopMessage obj) {
            // The class has no fields to compare, so the argument is never inspected.
            return true;
        }
        public void setDefaultValues() {
            // Always throws, even though there are no fields to set.
            throw new Exception("No default values available for this message");
        }
    }
}
