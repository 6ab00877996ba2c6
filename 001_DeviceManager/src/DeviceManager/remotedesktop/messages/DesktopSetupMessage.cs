/*
 * Holds display settings in a 2-byte payload: bitsperpixel then resolution, one unsigned byte
 * each, written and read in that order. The resolution field is a plain int. The nested RESOLUTION
 * enum names its intended values, but fromBuffer stores any byte it reads without checking it
 * against the enum.
 */
using System;
using System.Collections.Generic;

using Plugin.communication;

namespace DeviceManager.remotedesktop.messages {
    public class DesktopSetupMessage {
        /// <summary>
        /// 1 byte for bitsperpixel plus 1 for resolution.
        /// </summary>
        public const int SIZE = 2;

        /// <summary>
        /// The values are stored in the int field by casting: (int)RESOLUTION.HALF gives 1 and
        /// QUARTER gives 2. ORGINAL is used as spelled.
        /// </summary>
        public enum RESOLUTION {
            ORGINAL = 0,
            HALF = 1,
            QUARTER = 2
        }

        //ActionIDs
        public const byte SETUP = 10;

        public int bitsperpixel;
        public int resolution;

        //Constructor
        public DesktopSetupMessage() { }
        public DesktopSetupMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public DesktopSetupMessage(DesktopSetupMessage obj) {
            fromObject(obj);
        }

        public string getName() {
            return "DesktopSetupMessage";
        }

        public int getSize() {
            return SIZE;
        }

        public void fromObject(Object obj) {
            if(!(obj is DesktopSetupMessage))
                throw new Exception("Wrong class type");
            fromObject((DesktopSetupMessage)obj);
        }

        public void fromObject(DesktopSetupMessage obj) {
            this.bitsperpixel = obj.bitsperpixel;
            this.resolution = obj.resolution;
        }

        public void fromBuffer(byte[] buffer, int position) {
            if(position + getSize() > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
            // bitsperpixel is at position and resolution at position + 1; the increments do not
            // reach the caller.
            this.bitsperpixel = NumberConvert.getUInt8(buffer, position);
            position += 1;
            this.resolution = NumberConvert.getUInt8(buffer, position);
            position += 1;
        }

        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            // The write order must match fromBuffer, or the two settings swap meaning.
            buffer.AddRange(NumberConvert.toBufferUInt8(this.bitsperpixel));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.resolution));
            return buffer.ToArray();
        }

        public override bool Equals(object obj) {
            if(obj is DesktopSetupMessage)
                return Equals((DesktopSetupMessage)obj);
            else
                return false;
        }

        public bool Equals(DesktopSetupMessage obj) {
            // Compares the raw ints, so resolution 1 equals (int)RESOLUTION.HALF whether or not
            // the enum was used.
            if(this.bitsperpixel.Equals(obj.bitsperpixel) && this.resolution.Equals(obj.resolution))
                return true;
            return false;
        }
        public void setDefaultValues() {
            // Always throws; both fields must be set explicitly.
            throw new Exception("No default values available for this message");
        }
    }
}
