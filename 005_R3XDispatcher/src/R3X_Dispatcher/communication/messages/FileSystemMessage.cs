/*
 * Wraps the one-byte command header of a file-system exchange together with the constants that go
 * with it. These are the command and result codes, size limits and the FILESYSTEM value. Only
 * command is carried in the buffer. getBuffer writes it as a single byte and fromBuffer reads it
 * back at the given offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace R3X_Dispatcher.communication.messages
{
    public class FileSystemMessage
    {
        public enum FILESYSTEM_COMMAND
        {
            MOUNT = 0x01,
            LIST = 0x02,
            DELETE = 0x03,
            RENAME = 0x04,
            DOWNLOAD = 0x05,
            UPLOAD = 0x06,
            CREATE_DIR = 0x07,
            DELETE_DIR = 0x08
        }

        public enum FILESYSTEM_RESULT
        {
            OK = 0x00,
            FAIL = 0x01
        }

        /// <summary>
        /// These hex limits are 128, 1024 and 12 in decimal.
        /// </summary>
        public const int FILESYSTEM_MAX_STRING_LENGTH = 0x80;
        public const int FILESYSTEM_TRANSFER_SIZE = 0x400;
        public const int FILESYSTEM_LIST_COUNT = 0x0C;

        public const byte FILESYSTEM = 0xF0;

        public const int SIZE = 1;
        public const uint CHECKSUM = 2862141339;

        /// <summary>
        /// The TYPE, MIN and MAX constants record that command is an unsigned byte ranging from 0
        /// to 255.
        /// </summary>
        public const string TYPE_command = "uint8";
        public const long MIN_command = 0;
        public const long MAX_command = 255;

        /// <summary>
        /// Held as an int and set by casting from FILESYSTEM_COMMAND; for example,
        /// (int)FILESYSTEM_COMMAND.LIST gives 2.
        /// </summary>
        public int command;

        public FileSystemMessage()
        {
        }

        public FileSystemMessage(byte[] buffer)
        {
            // Needs exactly 1 byte, while fromBuffer accepts any buffer with a byte at position.
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize(" + getSize().ToString() + " bytes) not equal to buffersize(" + buffer.Length.ToString() + " bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public FileSystemMessage(FileSystemMessage obj)
        {
            fromObject(obj);
        }

        #region IMessage Member

        public string getName()
        {
            return "FileSystemMessage";
        }

        public int getSize()
        {
            return SIZE;
        }

        public void fromObject(Object obj)
        {
            if (!(obj is FileSystemMessage)) { throw new Exception("Wrong class type"); };
            fromObject((FileSystemMessage)obj);
        }

        public void fromObject(FileSystemMessage obj)
        {
            command = obj.command;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
            {
                throw new Exception("buffersize(" + buffer.Length.ToString() + " bytes) to small for message(" + getSize().ToString() + " bytes)");
            }

            // Example: a byte of 5 gives command 5, which casts back to
            // FILESYSTEM_COMMAND.DOWNLOAD.
            command = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

        }

        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(command));

            return buffer.ToArray();
        }

        public override bool Equals(Object obj)
        {
            // Any other type, or null, gives false rather than throwing.
            return obj is FileSystemMessage && Equals((FileSystemMessage)obj);
        }

        public bool Equals(FileSystemMessage obj)
        {
            if (
                    command.Equals(obj.command)
               )
            {
                return true;
            }
            return false;
        }

        public void setDefaultValues()
        {
            // Always throws, because there is no default command.
            throw new Exception("No default values available for this message");
        }
        #endregion
    }
}
