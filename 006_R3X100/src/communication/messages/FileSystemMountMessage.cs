using System;
using System.Collections.Generic;
using Plugin.communication;

namespace R3X_1_0_0.communication.messages
{
    /// <summary>
    /// File system functions
    /// </summary>
    public class FileSystemMountMessage:IMessageData, STHCommunication.data.IDataSerialize
    {
        /// <summary>
        /// Definition of the message id
        /// </summary>
        public const byte FILESYSTEM = 240;
        /// <summary>
        /// Definition of the message size
        /// </summary>
        public const int SIZE = 1;
        /// <summary>
        /// Definition of the message checksum
        /// </summary>
        public const uint CHECKSUM = 2862141339;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_command = "uint8";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_command = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_command = 255;
        /// <summary>
        /// Command that answers that message
        /// </summary>
        public int command;
        /// <summary>
        /// This class defines a FileSystemMountMessage message. Use it to create a FileSystemMountMessage message or to read the data from that message
        /// </summary>
        public FileSystemMountMessage() {

        }
        /// <summary>
        /// Constructor from a byte buffer, creates an instance of this class and import the message
        /// </summary>
        /// <param name="buffer">
        /// Buffer containing all data
        /// </param>
        public FileSystemMountMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");

            fromBuffer(buffer, 0);
        }
        /// <summary>
        /// Copy constructor, creates a copy from given object
        /// </summary>
        /// <param name="obj">
        /// FileSystemMountMessage object to copy
        /// </param>
        public FileSystemMountMessage(FileSystemMountMessage obj) {
            fromObject(obj);
        }
        /// <summary>
        /// Function to get the name of the message as string
        /// </summary>
        /// <returns>
        /// name of the message
        /// </returns>
        public string getName() {
            return "FileSystemMountMessage";
        }
        /// <summary>
        /// Function to get the size of the message
        /// </summary>
        /// <returns>
        /// size of the message in bytes
        /// </returns>
        public int getSize() {
            return SIZE;
        }
        /// <summary>
        /// Function to copy from another message
        /// </summary>
        /// <param name="obj">
        /// object to copy
        /// </param>
        public void fromObject(object obj) {
            if(!(obj is FileSystemMountMessage))
                throw new Exception("Wrong class type");

            fromObject((FileSystemMountMessage)obj);
        }
        /// <summary>
        /// Function to copy from another message
        /// </summary>
        /// <param name="obj">
        /// object to copy
        /// </param>
        public void fromObject(FileSystemMountMessage obj) {
            command = obj.command;
        }
        /// <summary>
        /// Function to copy from byte buffer. It reads the exact message size
        /// </summary>
        /// <param name="buffer">
        /// Buffer containing the message data
        /// </param>
        /// <param name="position">
        /// Position to start reading
        /// </param>
        public void fromBuffer(byte[] buffer, int position) {
            if(position + getSize() > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");

            command = NumberConvert.getUInt8(buffer, position);
            position += 1;//1 bytes used from buffer + 0 bits
        }
        /// <summary>
        /// Function to copy to a byte buffer with size of the exact message size
        /// </summary>
        /// <returns>
        /// Buffer containing data in correct order
        /// </returns>
        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(command));
            return buffer.ToArray();
        }
        /// <summary>
        /// Implementation of IEquatable, to compare objects
        /// </summary>
        /// <param name="obj">
        /// Object to compare with
        /// </param>
        /// <returns>
        /// true if equal, false if different
        /// </returns>
        public override bool Equals(object obj) {
            if(!(obj is FileSystemMountMessage))
                return false;
            return Equals((FileSystemMountMessage)obj);
        }
        /// <summary>
        /// Implementation of IEquatable, to compare objects
        /// </summary>
        /// <param name="obj">
        /// Object to compare with
        /// </param>
        /// <returns>
        /// true if equal, false if different
        /// </returns>
        public bool Equals(FileSystemMountMessage obj) {
            if(!command.Equals(obj.command)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Function to set all values to their defaults
        /// </summary>
        public void setDefaultValues() {
            throw new Exception("No default values available for this message");
        }
    }
}
