/*
 * Represents a 2-byte reply made of a command byte followed by a result byte, each decoded into an
 * int. It can be built from an array of exactly 2 bytes, read from an offset inside a larger
 * buffer, or copied from another instance. getBuffer writes the bytes back in the same order.
 * Equality compares only these two values.
 */
using System;
using Plugin;
using Plugin.communication;
using System.Collections.Generic;

namespace R3X_Dispatcher.communication.messages {
    public class FileSystemDeleteResponse
    {
        /// <summary>
        /// 1 byte for command plus 1 byte for result.
        /// </summary>
        public const int SIZE = 2;
        /// <summary>
        /// FileSystemRenameResponse has the same value and the same two-byte layout.
        /// </summary>
        public const uint CHECKSUM = 16604037;
        public const string TYPE_command = "uint8";
        public const long MIN_command = 0;
        public const long MAX_command = 255;
        public const string TYPE_result = "uint8";
        public const long MIN_result = 0;
        public const long MAX_result = 255;
        public int command;
        /// <summary>
        /// Stored as an int, and values outside MIN_result..MAX_result are not rejected in this
        /// class.
        /// </summary>
        public int result;
        public const Byte FILESYSTEM = 240;

        public FileSystemDeleteResponse()
        {

        }

        public FileSystemDeleteResponse(byte[] buffer)
        {
            // The array must be exactly 2 bytes. fromBuffer, by contrast, accepts a longer array
            // with an offset.
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public FileSystemDeleteResponse(FileSystemDeleteResponse obj)
        {
            fromObject(obj);
        }
        //#############################
        //# generic methods
        public string getName()
        {
            return "FileSystemDeleteResponse";
        }
        public int getSize()
        {
            return SIZE;
        }

        public void fromObject(object obj)
        {
            if (!(obj is FileSystemDeleteResponse))
            {
                throw new Exception("Wrong class type");
            }
            fromObject((FileSystemDeleteResponse) obj);
        }

        public void fromObject(FileSystemDeleteResponse obj)
        {
            this.command = obj.command;
            this.result = obj.result;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            // With a 5-byte buffer, position 3 passes (3+2=5) and position 4 throws.
            if (position+getSize() > buffer.Length)
            {
                throw new Exception("buffersize("+buffer.Length+" bytes) to small for message("+getSize()+" bytes)");
            }
            this.command = NumberConvert.getUInt8(buffer, position);
            position += 1;
            // The result's offset assumes command takes exactly one byte.
            this.result = NumberConvert.getUInt8(buffer, position);
            position += 1;
        }

        public byte[] getBuffer()
        {
            List <byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(this.command));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.result));
            return buffer.ToArray();
        }

        public override bool Equals(Object obj)
        {
            // A null or differently typed argument fails the is test, so false is returned without
            // calling the typed overload.
            if (obj is FileSystemDeleteResponse && Equals((FileSystemDeleteResponse)obj))
            {
                return true;
            }
            return false;
        }

        public bool Equals(FileSystemDeleteResponse obj)
        {
            if (this.command != obj.command)
            {
                return false;
            }
            if (this.result != obj.result)
            {
                return false;
            }
            return true;
        }
        //#############################
        //# message specific methods

        public void setDefaultValues()
        {
            // This always throws. A fresh instance keeps command and result at 0 from default
            // field initialisation.
            throw new Exception("No default values available for this message");
        }
    }
}
