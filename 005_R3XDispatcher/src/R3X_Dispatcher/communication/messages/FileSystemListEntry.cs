/*
 * Describes one 133-byte listing record made of a one-byte type, a four-byte size and a 128-byte
 * name. It can be built on its own. FileSystemListResponse nests twelve of these: its fromBuffer
 * calls this fromBuffer at successive 133-byte offsets, and its getBuffer concatenates each
 * entry's getBuffer output. SIZE here must therefore match the 133 stride used there. Unlike the
 * other message classes alongside it, it declares no FILESYSTEM constant.
 */
using System;
using Plugin;
using Plugin.communication;
using System.Collections.Generic;

namespace R3X_Dispatcher.communication.messages {
    public class FileSystemListEntry
    {
        /// <summary>
        /// 1 type byte plus 4 size bytes plus 128 name bytes gives 133.
        /// </summary>
        public const int SIZE = 133;
        public const uint CHECKSUM = 433091016;
        public const string TYPE_type = "uint8";
        public const long MIN_type = 0;
        public const long MAX_type = 255;
        public const string TYPE_size = "uint32";
        public const long MIN_size = 0;
        public const long MAX_size = 4294967295;
        public const string TYPE_name = "String";
        public const long SIZE_name = 128;
        /// <summary>
        /// A plain int rather than the FILESYSTEM_ENTRY enum. Nothing here maps or checks it
        /// against that enum's values.
        /// </summary>
        public int type;
        /// <summary>
        /// A long, because uint32 values up to 4294967295 do not fit in an int.
        /// </summary>
        public long size;
        private String _name = "";

        public FileSystemListEntry()
        {

        }

        public FileSystemListEntry(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public FileSystemListEntry(FileSystemListEntry obj)
        {
            fromObject(obj);
        }
        //#############################
        //# generic methods
        public string getName()
        {
            return "FileSystemListEntry";
        }
        public int getSize()
        {
            return SIZE;
        }

        public void fromObject(object obj)
        {
            if (!(obj is FileSystemListEntry))
            {
                throw new Exception("Wrong class type");
            }
            fromObject((FileSystemListEntry) obj);
        }

        public void fromObject(FileSystemListEntry obj)
        {
            this.type = obj.type;
            this.size = obj.size;
            this.name = obj.name;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            if (position+getSize() > buffer.Length)
            {
                // With a 1603-byte buffer, the last accepted position is 1470 (1470+133=1603).
                throw new Exception("buffersize("+buffer.Length+" bytes) to small for message("+getSize()+" bytes)");
            }
            this.type = NumberConvert.getUInt8(buffer, position);
            position += 1;
            // The size field occupies bytes 1 to 4 of the record, right after the type byte.
            this.size = NumberConvert.getUInt32(buffer, position);
            position += 4;
            // The name starts at offset 5 and runs to the record's end at 133.
            this.name = NumberConvert.getString(buffer, position, 128);
            position += 128;
        }

        public byte[] getBuffer()
        {
            List <byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(this.type));
            buffer.AddRange(NumberConvert.toBufferUInt32(this.size));
            // Padding the name to its full 128 bytes keeps every record exactly 133 bytes, which
            // the fixed stride in FileSystemListResponse relies on.
            buffer.AddRange(NumberConvert.toBufferString(this.name, 128));
            return buffer.ToArray();
        }

        public override bool Equals(Object obj)
        {
            if (obj is FileSystemListEntry && Equals((FileSystemListEntry)obj))
            {
                return true;
            }
            return false;
        }

        public bool Equals(FileSystemListEntry obj)
        {
            if (this.type != obj.type)
            {
                return false;
            }
            // Sizes are compared as longs, so the full uint32 range compares correctly.
            if (this.size != obj.size)
            {
                return false;
            }
            if (this.name != obj.name)
            {
                return false;
            }
            return true;
        }
        //#############################
        //# message specific methods
        public enum FILESYSTEM_ENTRY
        {
            /// <summary>
            /// FILE is 0 and DIRECTORY is 1, but the type field is not tied to these values
            /// anywhere in this class.
            /// </summary>
            FILE = 0,
            DIRECTORY = 1,
        }

        public void setDefaultValues()
        {
            throw new Exception("No default values available for this message");
        }

        public String name {
            get {
                return _name;
            }
            set {
                // A name longer than 128 characters keeps only its first 128.
                if (value.Length > 128)
                {
                    _name = value.Substring(0,128);
                }
                else
                {
                    _name = value;
                }
            }
        }
    }
}
