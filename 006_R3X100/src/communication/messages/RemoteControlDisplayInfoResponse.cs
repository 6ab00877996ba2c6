using System;
using System.Collections.Generic;
using Plugin.communication;

namespace R3X_1_0_0.communication.messages
{
    /// <summary>
    /// Answer of display info with info of all next frames
    /// </summary>
    public class RemoteControlDisplayInfoResponse:IMessageData, STHCommunication.data.IDataSerialize
    {
        /// <summary>
        /// Definition of the enum type
        /// </summary>
        public enum REMOTECONTROL_FRAMEBUFFER_TYPE {
            DISABLED = 0,//No feature available
            SSD1306 = 1,//http://www.adafruit.com/datasheets/SSD1306.pdf
            RGB565_LITTLE_ENDIAN = 2,//16 bit, with least significat bit sorted left ( LSB first )
            RGB565_BIG_ENDIAN = 3,//16 bit, with most significat bit sorted left ( MSB first )
        }
        /// <summary>
        /// Definition of the message id
        /// </summary>
        public const byte REMOTECONTROL_GETFRAMEBUFFER = 230;
        /// <summary>
        /// Definition of the message size
        /// </summary>
        public const int SIZE = 5;
        /// <summary>
        /// Definition of the message checksum
        /// </summary>
        public const uint CHECKSUM = 2437246950;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_type = "uint8";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_type = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_type = 255;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_width = "uint16";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_width = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_width = 65535;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_height = "uint16";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_height = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_height = 65535;
        /// <summary>
        /// Framebuffer type as defined in enum REMOTECONTROL_FRAMEBUFFER_TYPE
        /// </summary>
        public int type;
        /// <summary>
        /// Width of Framebuffer
        /// </summary>
        public int width;
        /// <summary>
        /// Height of Framebuffer
        /// </summary>
        public int height;
        /// <summary>
        /// This class defines a RemoteControlDisplayInfoResponse message. Use it to create a RemoteControlDisplayInfoResponse message or to read the data from that message
        /// </summary>
        public RemoteControlDisplayInfoResponse() {

        }
        /// <summary>
        /// Constructor from a byte buffer, creates an instance of this class and import the message
        /// </summary>
        /// <param name="buffer">
        /// Buffer containing all data
        /// </param>
        public RemoteControlDisplayInfoResponse(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");

            fromBuffer(buffer, 0);
        }
        /// <summary>
        /// Copy constructor, creates a copy from given object
        /// </summary>
        /// <param name="obj">
        /// RemoteControlDisplayInfoResponse object to copy
        /// </param>
        public RemoteControlDisplayInfoResponse(RemoteControlDisplayInfoResponse obj) {
            fromObject(obj);
        }
        /// <summary>
        /// Function to get the name of the message as string
        /// </summary>
        /// <returns>
        /// name of the message
        /// </returns>
        public string getName() {
            return "RemoteControlDisplayInfoResponse";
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
            if(!(obj is RemoteControlDisplayInfoResponse))
                throw new Exception("Wrong class type");

            fromObject((RemoteControlDisplayInfoResponse)obj);
        }
        /// <summary>
        /// Function to copy from another message
        /// </summary>
        /// <param name="obj">
        /// object to copy
        /// </param>
        public void fromObject(RemoteControlDisplayInfoResponse obj) {
            type = obj.type;
            width = obj.width;
            height = obj.height;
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

            type = NumberConvert.getUInt8(buffer, position);
            position += 1;
            width = NumberConvert.getUInt16(buffer, position);
            position += 2;
            height = NumberConvert.getUInt16(buffer, position);
            position += 2;//5 bytes used from buffer + 0 bits
        }
        /// <summary>
        /// Function to copy to a byte buffer with size of the exact message size
        /// </summary>
        /// <returns>
        /// Buffer containing data in correct order
        /// </returns>
        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(type));
            buffer.AddRange(NumberConvert.toBufferUInt16(width));
            buffer.AddRange(NumberConvert.toBufferUInt16(height));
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
            if(!(obj is RemoteControlDisplayInfoResponse))
                return false;
            return Equals((RemoteControlDisplayInfoResponse)obj);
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
        public bool Equals(RemoteControlDisplayInfoResponse obj) {
            if(!type.Equals(obj.type)) {
                return false;
            }
            if(!width.Equals(obj.width)) {
                return false;
            }
            if(!height.Equals(obj.height)) {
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
