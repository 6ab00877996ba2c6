/*
 * Maps a 7-byte block onto int fields, one byte each, in a fixed order: lock bits, three fuse
 * bytes and three signature bytes. The copy constructor, fromBuffer, getBuffer and Equals each
 * walk the same seven fields. Adding a field therefore means touching all four of them and
 * getSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace R3X_Dispatcher.communication.messages
{
    public class BootloaderFusesLockBitMessage
    {
        public static byte GETFUSESLOCKBITS = 5;

        public int lockbits;
        public int fuse_low;
        public int fuse_high;
        public int fuse_ext;
        public int signature1;
        public int signature2;
        public int signature3;

        public BootloaderFusesLockBitMessage()
        {
        }

        public BootloaderFusesLockBitMessage(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize(" + getSize().ToString() + " bytes) not equal to buffersize(" + buffer.Length.ToString() + " bytes)");
            }
            fromBuffer(buffer, 0);
        }

        /// <summary>
        /// Field-by-field copy. Every field is a value type, so the copy shares nothing with its
        /// source.
        /// </summary>
        public BootloaderFusesLockBitMessage(BootloaderFusesLockBitMessage obj)
        {
            lockbits = obj.lockbits;
            fuse_low = obj.fuse_low;
            fuse_high = obj.fuse_high;
            fuse_ext = obj.fuse_ext;
            signature1 = obj.signature1;
            signature2 = obj.signature2;
            signature3 = obj.signature3;
        }

        public static int getSize()
        {
            // Seven one-byte fields, 7 bytes in total.
            return 1 + 1 + 1 + 1 + 1 + 1 + 1;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
            {
                throw new Exception("buffersize(" + buffer.Length.ToString() + " bytes) to small for message(" + getSize().ToString() + " bytes)");
            }

            // Offsets relative to position: lockbits 0, fuse_low 1, fuse_high 2, fuse_ext 3,
            // signature1 4, signature2 5, signature3 6.
            lockbits = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            fuse_low = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            fuse_high = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            fuse_ext = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            signature1 = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            signature2 = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            signature3 = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
        }

        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            // Written in the same order fromBuffer reads, so the offsets stay matched in both
            // directions.
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(lockbits));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(fuse_low));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(fuse_high));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(fuse_ext));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(signature1));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(signature2));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(signature3));

            return buffer.ToArray();
        }

        /// <summary>
        /// True only when all seven fields agree.
        /// </summary>
        public bool Equals(BootloaderFusesLockBitMessage obj)
        {
            if (
                    lockbits.Equals(obj.lockbits) &&
                    fuse_low.Equals(obj.fuse_low) &&
                    fuse_high.Equals(obj.fuse_high) &&
                    fuse_ext.Equals(obj.fuse_ext) &&
                    signature1.Equals(obj.signature1) &&
                    signature2.Equals(obj.signature2) &&
                    signature3.Equals(obj.signature3)
               )
            {
                return true;
            }
            return false;
        }
    }
}
