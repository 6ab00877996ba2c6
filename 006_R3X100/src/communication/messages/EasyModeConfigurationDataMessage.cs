/*
 * Wraps one mode's settings with a version word and a mode byte in a fixed 56-byte layout: version
 * in bytes 0 and 1, mode in byte 2, then the 53-byte EasyModeConfiguration block. fromBuffer and
 * getBuffer walk these fields in the same order, and the settings block is delegated to
 * EasyModeConfiguration's own methods.
 */
using System;
using System.Collections.Generic;
using Plugin.communication;
using STHCommunication.data;

namespace R3X_1_0_0.communication.messages
{
    public class EasyModeConfigurationDataMessage : IMessageData, IDataSerialize
    {
        /// <summary>
        /// 2 + 1 + 53 = 56 bytes.
        /// </summary>
        public const int SIZE = ( 2 + 1 + EasyModeConfiguration.SIZE);

        public const uint CHECKSUM = 3095167384;

        public const String TYPE_version = "uint16";

        /// <summary>
        /// GET_EASYMODE has the same value, 21, as the constant of that name in
        /// EasyModeConfigurationMessage.
        /// </summary>
        public const byte GET_EASYMODE = 21;

        public const byte SET_EASYMODE = 22;

        public const byte SAVE_EASYMODE = 23;
        public const int VERSION = 1;
        /// <summary>
        /// Starts at VERSION, 1, and is overwritten by fromBuffer and fromObject.
        /// </summary>
        public int version = 1;

        public const String TYPE_mode = "uint8";
        public const Int64 MIN_mode = 0;
        public const Int64 MAX_mode = 255;
        /// <summary>
        /// An int holding a single unsigned byte, 0 to 255 per MIN_mode and MAX_mode.
        /// </summary>
        public int mode;

        public const String TYPE_settings = "EasyModeConfiguration";
        public EasyModeConfiguration settings = new EasyModeConfiguration();

        public EasyModeConfigurationDataMessage()
        {
        }

        public EasyModeConfigurationDataMessage(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public EasyModeConfigurationDataMessage(EasyModeConfigurationDataMessage obj)
        {
            fromObject(obj);
        }

        public String getName()
        {
            return "EasyModeConfigurationDataMessage";
        }
    
        public int getSize()
        {
            return SIZE;
        }

        public void fromObject(object obj)
        {
            if (!(obj is EasyModeConfigurationDataMessage))
            {
                throw new Exception("Wrong class type");
            }
            fromObject((EasyModeConfigurationDataMessage)obj);
        }

        /// <summary>
        /// version and mode are copied by value; settings is rebuilt through its copy constructor
        /// instead of being shared.
        /// </summary>
        public void fromObject(EasyModeConfigurationDataMessage obj)
        {
            //standard-fields
        
            version = obj.version;
        
            mode = obj.mode;
        
            settings = new EasyModeConfiguration(obj.settings);
        
        }

        /// <summary>
        /// After the bounds check, version is read as an unsigned 16-bit value from the first two
        /// bytes, mode from the third byte, and settings from position + 3. Example at position 10:
        /// settings occupies bytes 13 to 65.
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
        
            settings.fromBuffer(buffer, position);
            position += EasyModeConfiguration.SIZE;
        
        }

        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

        
            //standard-fields
        
            buffer.AddRange(NumberConvert.toBufferUInt16(version));
        
            buffer.AddRange(NumberConvert.toBufferUInt8(mode));
        
            buffer.AddRange(settings.getBuffer());
        

            return buffer.ToArray();
        }

        public override bool Equals(object obj)
        {
            return (obj is EasyModeConfigurationDataMessage ) ? Equals((EasyModeConfigurationDataMessage)obj) : false;
        }

        public new bool Equals(EasyModeConfigurationDataMessage obj)
        {
            if(version.Equals(obj.version) && mode.Equals(obj.mode) && settings.Equals(obj.settings))
            {
                return true;
            }
            return false;
        }

        public void setDefaultValues()
        {
            // Unlike EasyConfiguration and EasyModeConfiguration, this message has no preset, so a
            // generic setDefaultValues call throws here.
            throw new System.Exception("No default values available for this message");
        }
    }
}
