/*
 * Carries only a version word and a mode byte, three bytes in all, and converts them to and from
 * that layout. Its first two fields match those of EasyModeConfigurationDataMessage, without the
 * settings block, and it shares that class's GET_EASYMODE value of 21.
 */
using System;
using System.Collections.Generic;
using Plugin.communication;
using STHCommunication.data;

namespace R3X_1_0_0.communication.messages
{
    public class EasyModeConfigurationMessage : IMessageData, IDataSerialize
    {
        /// <summary>
        /// 2 bytes of version plus 1 byte of mode, 3 bytes in total.
        /// </summary>
        public const int SIZE = ( 2 + 1);

        public const uint CHECKSUM = 501478932;

        public const String TYPE_version = "uint16";

        public const byte GET_EASYMODE = 21;
        public const int VERSION = 1;
        /// <summary>
        /// Starts at VERSION, 1; fromBuffer or fromObject replaces it with the incoming value.
        /// </summary>
        public int version = 1;

        public const String TYPE_mode = "uint8";
        public const Int64 MIN_mode = 0;
        public const Int64 MAX_mode = 255;
        public int mode;

        public EasyModeConfigurationMessage()
        {
        }

        /// <summary>
        /// Only an exact 3-byte array is accepted; for example, a 56-byte data message buffer
        /// throws here.
        /// </summary>
        public EasyModeConfigurationMessage(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public EasyModeConfigurationMessage(EasyModeConfigurationMessage obj)
        {
            fromObject(obj);
        }

        public String getName()
        {
            return "EasyModeConfigurationMessage";
        }
    
        public int getSize()
        {
            return SIZE;
        }

        public void fromObject(object obj)
        {
            if (!(obj is EasyModeConfigurationMessage))
            {
                throw new Exception("Wrong class type");
            }
            fromObject((EasyModeConfigurationMessage)obj);
        }

        public void fromObject(EasyModeConfigurationMessage obj)
        {
            //standard-fields
        
            version = obj.version;
        
            mode = obj.mode;
        
        }

        /// <summary>
        /// The bytes at position and position + 1 form version through getUInt16, and the byte at
        /// position + 2 is mode. A 3-byte buffer therefore only accepts position 0.
        /// </summary>
        public void fromBuffer(byte[] buffer, int position)
        {
            if (position + getSize() > buffer.Length)
            {
                throw new Exception("buffersize("+buffer.Length+" bytes) to small for message("+getSize()+" bytes)");
            }

            //standard-fields
            
            version = NumberConvert.getUInt16(buffer, position);
            position += 2;
        
            mode = NumberConvert.getUInt8(buffer, position);
            position += 1;
        
        }

        /// <summary>
        /// Writes version and then mode, mirroring the order that fromBuffer reads them.
        /// </summary>
        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

        
            //standard-fields
        
            buffer.AddRange(NumberConvert.toBufferUInt16(version));
        
            buffer.AddRange(NumberConvert.toBufferUInt8(mode));
        

            return buffer.ToArray();
        }

        public override bool Equals(object obj)
        {
            return (obj is EasyModeConfigurationMessage ) ? Equals((EasyModeConfigurationMessage)obj) : false;
        }

        /// <summary>
        /// Equal when both version and mode match by value.
        /// </summary>
        public new bool Equals(EasyModeConfigurationMessage obj)
        {
            if(version.Equals(obj.version) && mode.Equals(obj.mode))
            {
                return true;
            }
            return false;
        }

        public void setDefaultValues()
        {
            // No preset exists for this message, so a generic setDefaultValues call throws.
            throw new System.Exception("No default values available for this message");
        }
    }
}
