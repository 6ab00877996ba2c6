/*
 * Represents a 130-byte reply that carries a command byte, a result byte and a 128-byte label.
 * fromBuffer and getBuffer use the same order, with the label starting at offset 2. Copying and
 * byte parsing both assign through the label property, so the label is always cut to 128
 * characters. Equality compares all three fields by value.
 */
using System;
using Plugin;
using Plugin.communication;
using System.Collections.Generic;

namespace R3X_Dispatcher.communication.messages {
    public class FileSystemMountResponse
    {
        /// <summary>
        /// 1 command byte plus 1 result byte plus 128 label bytes gives 130.
        /// </summary>
        public const int SIZE = 130;
        public const uint CHECKSUM = 3028271950;
        public const string TYPE_command = "uint8";
        public const long MIN_command = 0;
        public const long MAX_command = 255;
        public const string TYPE_result = "uint8";
        public const long MIN_result = 0;
        public const long MAX_result = 255;
        public const string TYPE_label = "String";
        public const long SIZE_label = 128;
        public int command;
        public int result;
        /// <summary>
        /// Starts as an empty string, so a fresh instance has a non-null label.
        /// </summary>
        private String _label = "";
        public const Byte FILESYSTEM = 240;

        public FileSystemMountResponse()
        {

        }

        public FileSystemMountResponse(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                // The array must be exactly 130 bytes. fromBuffer accepts a longer one with an
                // offset.
                throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public FileSystemMountResponse(FileSystemMountResponse obj)
        {
            fromObject(obj);
        }
        //#############################
        //# generic methods
        public string getName()
        {
            return "FileSystemMountResponse";
        }
        public int getSize()
        {
            return SIZE;
        }

        public void fromObject(object obj)
        {
            if (!(obj is FileSystemMountResponse))
            {
                throw new Exception("Wrong class type");
            }
            fromObject((FileSystemMountResponse) obj);
        }

        public void fromObject(FileSystemMountResponse obj)
        {
            this.command = obj.command;
            this.result = obj.result;
            this.label = obj.label;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            // With a 200-byte buffer, position 70 passes (70+130=200) and position 71 throws.
            if (position+getSize() > buffer.Length)
            {
                throw new Exception("buffersize("+buffer.Length+" bytes) to small for message("+getSize()+" bytes)");
            }
            this.command = NumberConvert.getUInt8(buffer, position);
            position += 1;
            this.result = NumberConvert.getUInt8(buffer, position);
            position += 1;
            // The label begins at offset 2, after the command and result bytes.
            this.label = NumberConvert.getString(buffer, position, 128);
            position += 128;
        }

        public byte[] getBuffer()
        {
            List <byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(this.command));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.result));
            // The label is padded to a full 128 bytes, so the output is always 130 bytes.
            buffer.AddRange(NumberConvert.toBufferString(this.label, 128));
            return buffer.ToArray();
        }

        public override bool Equals(Object obj)
        {
            if (obj is FileSystemMountResponse && Equals((FileSystemMountResponse)obj))
            {
                return true;
            }
            return false;
        }

        public bool Equals(FileSystemMountResponse obj)
        {
            if (this.command != obj.command)
            {
                return false;
            }
            if (this.result != obj.result)
            {
                return false;
            }
            // Strings are compared by value, after any truncation the setter applied.
            if (this.label != obj.label)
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

        public String label {
            get {
                return _label;
            }
            set {
                // A value longer than 128 characters keeps only its first 128. A null value throws
                // on value.Length.
                if (value.Length > 128)
                {
                    _label = value.Substring(0,128);
                }
                else
                {
                    _label = value;
                }
            }
        }
    }
}
