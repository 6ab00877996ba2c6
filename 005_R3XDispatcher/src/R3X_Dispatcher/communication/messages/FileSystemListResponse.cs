/*
 * Carries a 1603-byte listing reply made of a seven-byte header (command, result, start_index,
 * total_count, count) followed by exactly twelve 133-byte FileSystemListEntry records. fromBuffer
 * decodes the header and hands each 133-byte slice to the matching entry's own fromBuffer.
 * getBuffer emits the header and appends every entry's bytes. As a result, all twelve slots are
 * always encoded and decoded, whatever count holds. fromObject builds a fresh array of copied
 * entries, whereas fromBuffer overwrites the entry objects already in place. Equality checks the
 * header fields and all twelve entries.
 */
using System;
using Plugin;
using Plugin.communication;
using System.Collections.Generic;

namespace R3X_Dispatcher.communication.messages {
    public class FileSystemListResponse
    {
        /// <summary>
        /// The 7 header bytes plus 12 × 133 entry bytes gives 7 + 1596 = 1603.
        /// </summary>
        public const int SIZE = 1603;
        public const uint CHECKSUM = 3467978373;
        public const string TYPE_command = "uint8";
        public const long MIN_command = 0;
        public const long MAX_command = 255;
        public const string TYPE_result = "uint8";
        public const long MIN_result = 0;
        public const long MAX_result = 255;
        public const string TYPE_start_index = "uint16";
        public const long MIN_start_index = 0;
        public const long MAX_start_index = 65535;
        public const string TYPE_total_count = "uint16";
        public const long MIN_total_count = 0;
        public const long MAX_total_count = 65535;
        public const string TYPE_count = "uint8";
        public const long MIN_count = 0;
        public const long MAX_count = 255;
        public const string TYPE_entries = "FileSystemListEntry";
        public int command;
        public int result;
        /// <summary>
        /// Copied to and from the wire unchanged. Nothing in this class relates it to the entries
        /// array.
        /// </summary>
        public int start_index;
        public int total_count;
        /// <summary>
        /// Only one byte wide on the wire (0-255). It is never used to limit how many entries are
        /// read, written or compared.
        /// </summary>
        public int count;
        /// <summary>
        /// Pre-filled with 12 instances because fromBuffer writes into existing entries rather than
        /// creating them. The length 12 matches the hard-coded indexes 0 to 11 used by every method
        /// below.
        /// </summary>
        public FileSystemListEntry[] entries = new FileSystemListEntry[] {
            new FileSystemListEntry(),
            new FileSystemListEntry(),
            new FileSystemListEntry(),
            new FileSystemListEntry(),
            new FileSystemListEntry(),
            new FileSystemListEntry(),
            new FileSystemListEntry(),
            new FileSystemListEntry(),
            new FileSystemListEntry(),
            new FileSystemListEntry(),
            new FileSystemListEntry(),
            new FileSystemListEntry()
        };
        public const Byte FILESYSTEM = 240;

        public FileSystemListResponse()
        {

        }

        public FileSystemListResponse(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                // The array must be exactly 1603 bytes.
                throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public FileSystemListResponse(FileSystemListResponse obj)
        {
            fromObject(obj);
        }
        //#############################
        //# generic methods
        public string getName()
        {
            return "FileSystemListResponse";
        }
        public int getSize()
        {
            return SIZE;
        }

        public void fromObject(object obj)
        {
            if (!(obj is FileSystemListResponse))
            {
                throw new Exception("Wrong class type");
            }
            fromObject((FileSystemListResponse) obj);
        }

        public void fromObject(FileSystemListResponse obj)
        {
            this.command = obj.command;
            this.result = obj.result;
            this.start_index = obj.start_index;
            this.total_count = obj.total_count;
            this.count = obj.count;
            // A new array of new entry objects makes the copy independent, so later changes to
            // obj's entries do not show here. This requires obj to have at least 12 entries.
            entries = new FileSystemListEntry[12];
            entries[0] = new FileSystemListEntry(obj.entries[0]);
            entries[1] = new FileSystemListEntry(obj.entries[1]);
            entries[2] = new FileSystemListEntry(obj.entries[2]);
            entries[3] = new FileSystemListEntry(obj.entries[3]);
            entries[4] = new FileSystemListEntry(obj.entries[4]);
            entries[5] = new FileSystemListEntry(obj.entries[5]);
            entries[6] = new FileSystemListEntry(obj.entries[6]);
            entries[7] = new FileSystemListEntry(obj.entries[7]);
            entries[8] = new FileSystemListEntry(obj.entries[8]);
            entries[9] = new FileSystemListEntry(obj.entries[9]);
            entries[10] = new FileSystemListEntry(obj.entries[10]);
            entries[11] = new FileSystemListEntry(obj.entries[11]);
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            // This single check covers the whole 1603 bytes. Each nested entry's fromBuffer then
            // runs its own 133-byte check on its slice.
            if (position+getSize() > buffer.Length)
            {
                throw new Exception("buffersize("+buffer.Length+" bytes) to small for message("+getSize()+" bytes)");
            }
            this.command = NumberConvert.getUInt8(buffer, position);
            position += 1;
            this.result = NumberConvert.getUInt8(buffer, position);
            position += 1;
            // Relative to position, start_index occupies offsets 2 to 3 and total_count occupies 4
            // to 5.
            this.start_index = NumberConvert.getUInt16(buffer, position);
            position += 2;
            this.total_count = NumberConvert.getUInt16(buffer, position);
            position += 2;
            // count is the last header byte, at offset 6, so the first entry begins at offset 7.
            this.count = NumberConvert.getUInt8(buffer, position);
            position += 1;
            // Entry i starts at position + 7 + 133*i. With position 0, entry 11 starts at 1470 and
            // ends at 1603.
            entries[0].fromBuffer(buffer, position);
            position += 133;
            entries[1].fromBuffer(buffer, position);
            position += 133;
            entries[2].fromBuffer(buffer, position);
            position += 133;
            entries[3].fromBuffer(buffer, position);
            position += 133;
            entries[4].fromBuffer(buffer, position);
            position += 133;
            entries[5].fromBuffer(buffer, position);
            position += 133;
            entries[6].fromBuffer(buffer, position);
            position += 133;
            entries[7].fromBuffer(buffer, position);
            position += 133;
            entries[8].fromBuffer(buffer, position);
            position += 133;
            entries[9].fromBuffer(buffer, position);
            position += 133;
            entries[10].fromBuffer(buffer, position);
            position += 133;
            entries[11].fromBuffer(buffer, position);
            position += 133;
        }

        public byte[] getBuffer()
        {
            // The header is written first, in the same field order fromBuffer reads it.
            List <byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(this.command));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.result));
            buffer.AddRange(NumberConvert.toBufferUInt16(this.start_index));
            buffer.AddRange(NumberConvert.toBufferUInt16(this.total_count));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.count));
            // Each entry contributes exactly 133 bytes because its name is padded to 128. This
            // keeps the total at SIZE even when count is below 12.
            buffer.AddRange(entries[0].getBuffer());
            buffer.AddRange(entries[1].getBuffer());
            buffer.AddRange(entries[2].getBuffer());
            buffer.AddRange(entries[3].getBuffer());
            buffer.AddRange(entries[4].getBuffer());
            buffer.AddRange(entries[5].getBuffer());
            buffer.AddRange(entries[6].getBuffer());
            buffer.AddRange(entries[7].getBuffer());
            buffer.AddRange(entries[8].getBuffer());
            buffer.AddRange(entries[9].getBuffer());
            buffer.AddRange(entries[10].getBuffer());
            buffer.AddRange(entries[11].getBuffer());
            return buffer.ToArray();
        }

        public override bool Equals(Object obj)
        {
            if (obj is FileSystemListResponse && Equals((FileSystemListResponse)obj))
            {
                return true;
            }
            return false;
        }

        public bool Equals(FileSystemListResponse obj)
        {
            if (this.command != obj.command)
            {
                return false;
            }
            if (this.result != obj.result)
            {
                return false;
            }
            if (this.start_index != obj.start_index)
            {
                return false;
            }
            if (this.total_count != obj.total_count)
            {
                return false;
            }
            if (this.count != obj.count)
            {
                return false;
            }
            // Slots beyond count still take part. Two replies that list the same entries but hold
            // different leftover data in later slots are unequal.
            if (!this.entries[0].Equals(obj.entries[0]))
            {
                return false;
            }
            if (!this.entries[1].Equals(obj.entries[1]))
            {
                return false;
            }
            if (!this.entries[2].Equals(obj.entries[2]))
            {
                return false;
            }
            if (!this.entries[3].Equals(obj.entries[3]))
            {
                return false;
            }
            if (!this.entries[4].Equals(obj.entries[4]))
            {
                return false;
            }
            if (!this.entries[5].Equals(obj.entries[5]))
            {
                return false;
            }
            if (!this.entries[6].Equals(obj.entries[6]))
            {
                return false;
            }
            if (!this.entries[7].Equals(obj.entries[7]))
            {
                return false;
            }
            if (!this.entries[8].Equals(obj.entries[8]))
            {
                return false;
            }
            if (!this.entries[9].Equals(obj.entries[9]))
            {
                return false;
            }
            if (!this.entries[10].Equals(obj.entries[10]))
            {
                return false;
            }
            if (!this.entries[11].Equals(obj.entries[11]))
            {
                return false;
            }
            return true;
        }
        //#############################
        //# message specific methods

        public void setDefaultValues()
        {
            // This always throws. A fresh instance has zeroed header fields and twelve default
            // entries.
            throw new Exception("No default values available for this message");
        }
    }
}
