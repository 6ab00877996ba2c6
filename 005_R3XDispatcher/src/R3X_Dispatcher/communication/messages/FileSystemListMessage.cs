/*
 * Builds and parses a 131-byte listing request: a command byte, a 128-byte path and a two-byte
 * start_index. fromBuffer and getBuffer walk the fields in the same order, so bytes from getBuffer
 * read back into an equal object. The path setter cuts strings to 128 characters on every route
 * in, whether fromBuffer, fromObject or direct assignment.
 */
using System;
using Plugin;
using Plugin.communication;
using System.Collections.Generic;

namespace R3X_Dispatcher.communication.messages {
    public class FileSystemListMessage
    {
        /// <summary>
        /// 1 command byte plus 128 path bytes plus 2 start_index bytes gives 131.
        /// </summary>
        public const int SIZE = 131;
        public const uint CHECKSUM = 201220339;
        public const string TYPE_command = "uint8";
        public const long MIN_command = 0;
        public const long MAX_command = 255;
        public const string TYPE_path = "String";
        public const long SIZE_path = 128;
        public const string TYPE_start_index = "uint16";
        public const long MIN_start_index = 0;
        public const long MAX_start_index = 65535;
        public int command;
        private String _path = "";
        /// <summary>
        /// An int holding a uint16 wire value. 65535 is the largest value two bytes can carry, but
        /// larger ints are not rejected here.
        /// </summary>
        public int start_index;
        public const Byte FILESYSTEM = 240;

        public FileSystemListMessage()
        {

        }

        public FileSystemListMessage(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                // The array must be exactly 131 bytes. Use fromBuffer to read the message from
                // inside a longer array.
                throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public FileSystemListMessage(FileSystemListMessage obj)
        {
            fromObject(obj);
        }
        //#############################
        //# generic methods
        public string getName()
        {
            return "FileSystemListMessage";
        }
        public int getSize()
        {
            return SIZE;
        }

        public void fromObject(object obj)
        {
            if (!(obj is FileSystemListMessage))
            {
                throw new Exception("Wrong class type");
            }
            fromObject((FileSystemListMessage) obj);
        }

        public void fromObject(FileSystemListMessage obj)
        {
            this.command = obj.command;
            this.path = obj.path;
            this.start_index = obj.start_index;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            // With a 200-byte buffer, position 69 passes (69+131=200) and position 70 throws.
            if (position+getSize() > buffer.Length)
            {
                throw new Exception("buffersize("+buffer.Length+" bytes) to small for message("+getSize()+" bytes)");
            }
            this.command = NumberConvert.getUInt8(buffer, position);
            position += 1;
            // The path occupies offsets 1 through 128.
            this.path = NumberConvert.getString(buffer, position, 128);
            position += 128;
            // start_index lands at offset 129, because the path always consumes its full 128
            // bytes.
            this.start_index = NumberConvert.getUInt16(buffer, position);
            position += 2;
        }

        public byte[] getBuffer()
        {
            List <byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(this.command));
            buffer.AddRange(NumberConvert.toBufferString(this.path, 128));
            // Written after the padded path, so the path must emit exactly 128 bytes for
            // start_index to sit at offset 129.
            buffer.AddRange(NumberConvert.toBufferUInt16(this.start_index));
            return buffer.ToArray();
        }

        public override bool Equals(Object obj)
        {
            if (obj is FileSystemListMessage && Equals((FileSystemListMessage)obj))
            {
                return true;
            }
            return false;
        }

        public bool Equals(FileSystemListMessage obj)
        {
            if (this.command != obj.command)
            {
                return false;
            }
            // C# compares strings by value. Because the setter truncates, two paths that differ
            // only after character 128 compare equal.
            if (this.path != obj.path)
            {
                return false;
            }
            if (this.start_index != obj.start_index)
            {
                return false;
            }
            return true;
        }
        //#############################
        //# message specific methods

        public void setDefaultValues()
        {
            throw new Exception("No default values available for this message");
        }

        public String path {
            get {
                return _path;
            }
            set {
                // A value longer than 128 characters keeps only its first 128. A null value throws
                // on value.Length.
                if (value.Length > 128)
                {
                    _path = value.Substring(0,128);
                }
                else
                {
                    _path = value;
                }
            }
        }
    }
}
