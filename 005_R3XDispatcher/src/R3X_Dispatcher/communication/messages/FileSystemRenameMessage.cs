/*
 * Encodes a 257-byte rename request: one command byte followed by two consecutive 128-byte string
 * fields, path first and path_new second. Both strings pass through setters that cut them to 128
 * characters. fromBuffer, getBuffer, fromObject and Equals all handle path before path_new.
 * Changing that order in one of the byte methods but not the other would make the fields swap on a
 * round trip.
 */
using System;
using Plugin;
using Plugin.communication;
using System.Collections.Generic;

namespace R3X_Dispatcher.communication.messages {
    public class FileSystemRenameMessage
    {
        /// <summary>
        /// 1 command byte plus 128 bytes for path plus 128 bytes for path_new gives 257.
        /// </summary>
        public const int SIZE = 257;
        public const uint CHECKSUM = 3433570762;
        public const string TYPE_command = "uint8";
        public const long MIN_command = 0;
        public const long MAX_command = 255;
        public const string TYPE_path = "String";
        public const long SIZE_path = 128;
        public const string TYPE_path_new = "String";
        public const long SIZE_path_new = 128;
        public int command;
        /// <summary>
        /// Both backing strings start empty, so a fresh instance has non-null values for each.
        /// </summary>
        private String _path = "";
        private String _path_new = "";
        public const Byte FILESYSTEM = 240;

        public FileSystemRenameMessage()
        {

        }

        public FileSystemRenameMessage(byte[] buffer)
        {
            // The array must be exactly 257 bytes.
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public FileSystemRenameMessage(FileSystemRenameMessage obj)
        {
            fromObject(obj);
        }
        //#############################
        //# generic methods
        public string getName()
        {
            return "FileSystemRenameMessage";
        }
        public int getSize()
        {
            return SIZE;
        }

        public void fromObject(object obj)
        {
            if (!(obj is FileSystemRenameMessage))
            {
                throw new Exception("Wrong class type");
            }
            fromObject((FileSystemRenameMessage) obj);
        }

        public void fromObject(FileSystemRenameMessage obj)
        {
            this.command = obj.command;
            this.path = obj.path;
            this.path_new = obj.path_new;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            // With a 300-byte buffer, position 43 passes (43+257=300) and position 44 throws.
            if (position+getSize() > buffer.Length)
            {
                throw new Exception("buffersize("+buffer.Length+" bytes) to small for message("+getSize()+" bytes)");
            }
            this.command = NumberConvert.getUInt8(buffer, position);
            position += 1;
            // path occupies offsets 1 through 128.
            this.path = NumberConvert.getString(buffer, position, 128);
            position += 128;
            // path_new occupies offsets 129 through 256. This position depends on path consuming
            // its full 128 bytes.
            this.path_new = NumberConvert.getString(buffer, position, 128);
            position += 128;
        }

        public byte[] getBuffer()
        {
            List <byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(this.command));
            buffer.AddRange(NumberConvert.toBufferString(this.path, 128));
            // Both strings are written at full width, so path_new always starts at byte 129 of the
            // output.
            buffer.AddRange(NumberConvert.toBufferString(this.path_new, 128));
            return buffer.ToArray();
        }

        public override bool Equals(Object obj)
        {
            if (obj is FileSystemRenameMessage && Equals((FileSystemRenameMessage)obj))
            {
                return true;
            }
            return false;
        }

        public bool Equals(FileSystemRenameMessage obj)
        {
            if (this.command != obj.command)
            {
                return false;
            }
            // Strings are compared by value. Paths that differ only after character 128 are equal
            // once truncated.
            if (this.path != obj.path)
            {
                return false;
            }
            if (this.path_new != obj.path_new)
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

        public String path_new {
            get {
                return _path_new;
            }
            set {
                // path_new is cut to 128 characters by the same rule.
                if (value.Length > 128)
                {
                    _path_new = value.Substring(0,128);
                }
                else
                {
                    _path_new = value;
                }
            }
        }
    }
}
