/*
 * Wraps a one-byte request that holds only a command value. It can be converted to and from a byte
 * array and copied between instances. The buffer constructor demands an array of exactly 1 byte,
 * while fromBuffer reads the single byte at any valid offset inside a larger array.
 */
using System;
using Plugin;
using Plugin.communication;
using System.Collections.Generic;

namespace R3X_Dispatcher.communication.messages {
    public class FileSystemMountMessage
    {
        /// <summary>
        /// Only the command byte is on the wire.
        /// </summary>
        public const int SIZE = 1;
        public const uint CHECKSUM = 2862141339;
        public const string TYPE_command = "uint8";
        public const long MIN_command = 0;
        public const long MAX_command = 255;
        /// <summary>
        /// Stored as an int although only one unsigned byte is carried, and no range check is made
        /// here.
        /// </summary>
        public int command;
        public const Byte FILESYSTEM = 240;

        public FileSystemMountMessage()
        {

        }

        public FileSystemMountMessage(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                // Any array other than a single byte throws, including an empty one.
                throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public FileSystemMountMessage(FileSystemMountMessage obj)
        {
            fromObject(obj);
        }
        //#############################
        //# generic methods
        public string getName()
        {
            return "FileSystemMountMessage";
        }
        public int getSize()
        {
            return SIZE;
        }

        public void fromObject(object obj)
        {
            if (!(obj is FileSystemMountMessage))
            {
                throw new Exception("Wrong class type");
            }
            fromObject((FileSystemMountMessage) obj);
        }

        public void fromObject(FileSystemMountMessage obj)
        {
            this.command = obj.command;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            // A zero-length buffer fails even at position 0, because 0+1 > 0. The last accepted
            // offset is buffer.Length-1.
            if (position+getSize() > buffer.Length)
            {
                throw new Exception("buffersize("+buffer.Length+" bytes) to small for message("+getSize()+" bytes)");
            }
            this.command = NumberConvert.getUInt8(buffer, position);
            position += 1;
        }

        public byte[] getBuffer()
        {
            List <byte> buffer = new List<byte>();
            // The result is a one-element array.
            buffer.AddRange(NumberConvert.toBufferUInt8(this.command));
            return buffer.ToArray();
        }

        public override bool Equals(Object obj)
        {
            if (obj is FileSystemMountMessage && Equals((FileSystemMountMessage)obj))
            {
                return true;
            }
            return false;
        }

        public bool Equals(FileSystemMountMessage obj)
        {
            // Equality rests on this one value, so two instances with the same command are equal.
            if (this.command != obj.command)
            {
                return false;
            }
            return true;
        }
        //#############################
        //# message specific methods

        public void setDefaultValues()
        {
            // This always throws. A fresh instance keeps command at 0.
            throw new Exception("No default values available for this message");
        }
    }
}
