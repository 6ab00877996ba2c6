using System;
using System.Collections.Generic;
using System.Collections;
using Plugin.communication;

namespace R3X_1_0_0.communication.messages
{
    /// <summary>
    /// Generic framebuffer response, length and type of buffer is depending on FramebufferInfoResponse
    /// </summary>
    public class RemoteControlDisplayResponse:IMessageData, STHCommunication.data.IDataSerialize
    {
        /// <summary>
        /// Definition of the message id
        /// </summary>
        public const byte REMOTECONTROL_GETFRAMEBUFFER = 230;
        /// <summary>
        /// Definition of the message size
        /// </summary>
        public const int SIZE = 1026;
        /// <summary>
        /// Definition of the message checksum
        /// </summary>
        public const uint CHECKSUM = 292505908;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_page = "uint16";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_page = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_page = 65535;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_data = "uint8";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_data = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_data = 255;
        /// <summary>
        /// Start page of buffer
        /// </summary>
        public int page;
        /// <summary>
        /// Next buffer bytes
        /// </summary>
        public byte[] data = new byte[1024];
        /// <summary>
        /// This class defines a RemoteControlDisplayResponse message. Use it to create a RemoteControlDisplayResponse message or to read the data from that message
        /// </summary>
        public RemoteControlDisplayResponse() {

        }
        /// <summary>
        /// Constructor from a byte buffer, creates an instance of this class and import the message
        /// </summary>
        /// <param name="buffer">
        /// Buffer containing all data
        /// </param>
        public RemoteControlDisplayResponse(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");

            fromBuffer(buffer, 0);
        }
        /// <summary>
        /// Copy constructor, creates a copy from given object
        /// </summary>
        /// <param name="obj">
        /// RemoteControlDisplayResponse object to copy
        /// </param>
        public RemoteControlDisplayResponse(RemoteControlDisplayResponse obj) {
            fromObject(obj);
        }
        /// <summary>
        /// Function to get the name of the message as string
        /// </summary>
        /// <returns>
        /// name of the message
        /// </returns>
        public string getName() {
            return "RemoteControlDisplayResponse";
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
            if(!(obj is RemoteControlDisplayResponse))
                throw new Exception("Wrong class type");

            fromObject((RemoteControlDisplayResponse)obj);
        }
        /// <summary>
        /// Function to copy from another message
        /// </summary>
        /// <param name="obj">
        /// object to copy
        /// </param>
        public void fromObject(RemoteControlDisplayResponse obj) {
            page = obj.page;
            data = (byte[])obj.data.Clone();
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

            page = NumberConvert.getUInt16(buffer, position);
            position += 2;
            //get byte array
            data = NumberConvert.getBuffer(buffer, position, 1024);
            position += 1024;//1026 bytes used from buffer + 0 bits
        }
        /// <summary>
        /// Function to copy to a byte buffer with size of the exact message size
        /// </summary>
        /// <returns>
        /// Buffer containing data in correct order
        /// </returns>
        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt16(page));
            buffer.AddRange(NumberConvert.toBuffer(data, 1024));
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
            if(!(obj is RemoteControlDisplayResponse))
                return false;
            return Equals((RemoteControlDisplayResponse)obj);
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
        public bool Equals(RemoteControlDisplayResponse obj) {
            if(!page.Equals(obj.page)) {
                return false;
            }
            if(!StructuralComparisons.StructuralEqualityComparer.Equals(data, obj.data)) {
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
