/*
 * Describes a desktop in a fixed 13-byte payload: bits per pixel, width, height, horizontal dpi
 * and vertical dpi, written by getBuffer and read by fromBuffer in the same order. Width and
 * height are stored as long, so unsigned 32-bit values fit. Construction from a buffer, copying
 * and equality work as in the other message classes and cover all five fields.
 */
using System;
using System.Collections.Generic;

using Plugin.communication;

namespace DeviceManager.remotedesktop.messages {
    public class DesktopInfoMessage {
        /// <summary>
        /// 1 (bitsperpixel) + 4 (width) + 4 (height) + 2 (dpiX) + 2 (dpiY) = 13.
        /// </summary>
        public const int SIZE = 13;
        //ActionIDs
        public const byte INFO = 1;

        public int bitsperpixel;
        /// <summary>
        /// long can hold the whole unsigned 32-bit range up to 4,294,967,295, which is beyond
        /// int.MaxValue.
        /// </summary>
        public long width; //4 byte
        public long height; //4 byte
        public int dpiX; //2 byte
        public int dpiY; //2 byte

        //Constructor
        public DesktopInfoMessage() { }
        public DesktopInfoMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public DesktopInfoMessage(DesktopInfoMessage obj) {
            fromObject(obj);
        }

        public string getName() {
            return "DesktopInfoMessage";
        }

        public int getSize() {
            return SIZE;
        }

        public void fromObject(Object obj) {
            if(!(obj is DesktopInfoMessage))
                throw new Exception("Wrong class type");
            fromObject((DesktopInfoMessage)obj);
        }

        public void fromObject(DesktopInfoMessage obj) {
            this.bitsperpixel = obj.bitsperpixel;
            this.width = obj.width;
            this.height = obj.height;
            this.dpiX = obj.dpiX;
            this.dpiY = obj.dpiY;
        }

        public void fromBuffer(byte[] buffer, int position) {
            // Example: position 2 in a 14-byte buffer gives 2 + 13 = 15 > 14 and throws.
            if(position + getSize() > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
            // Relative to position, the offsets are: bitsperpixel at 0, width at 1–4, height at
            // 5–8, dpiX at 9–10, dpiY at 11–12.
            this.bitsperpixel = NumberConvert.getUInt8(buffer, position);
            position += 1;
            this.width = NumberConvert.getUInt32(buffer, position);
            position += 4;
            this.height = NumberConvert.getUInt32(buffer, position);
            position += 4;
            this.dpiX = NumberConvert.getUInt16(buffer, position);
            position += 2;
            this.dpiY = NumberConvert.getUInt16(buffer, position);
            position += 2;
        }

        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            // The order must match fromBuffer exactly; swapping any two writes shifts every later
            // field when the data is read back.
            buffer.AddRange(NumberConvert.toBufferUInt8(this.bitsperpixel));
            buffer.AddRange(NumberConvert.toBufferUInt32(this.width));
            buffer.AddRange(NumberConvert.toBufferUInt32(this.height));
            buffer.AddRange(NumberConvert.toBufferUInt16(this.dpiX));
            buffer.AddRange(NumberConvert.toBufferUInt16(this.dpiY));
            return buffer.ToArray();
        }

        public override bool Equals(object obj) {
            if(obj is DesktopInfoMessage)
                return Equals((DesktopInfoMessage)obj);
            else
                return false;
        }

        public bool Equals(DesktopInfoMessage obj) {
            // All five fields must match; for example, a different dpiY alone makes the messages
            // unequal.
            if(this.bitsperpixel.Equals(obj.bitsperpixel) &&
                this.width.Equals(obj.width) &&
                this.height.Equals(obj.height) &&
                this.dpiX.Equals(obj.dpiX) &&
                this.dpiY.Equals(obj.dpiY))
                return true;
            return false;
        }
        public void setDefaultValues() {
            // Always throws; every field must be set by hand or read from a buffer.
            throw new Exception("No default values available for this message");
        }
    }
}
