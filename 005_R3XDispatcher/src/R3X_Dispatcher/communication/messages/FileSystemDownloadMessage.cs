using System;
using System.Collections.Generic;
namespace R3X_Dispatcher.communication.messages
{
	/// <summary>
	/// Request of 133 bytes: command (1), path (128) and offset (4), in that order on the wire.
	/// </summary>
	public class FileSystemDownloadMessage
	{
		//values
		public const int SIZE = 133;
		public const UInt32 CHECKSUM = 1575133790;
		public const string TYPE_command = "uint8";
		public const Int64 MIN_command = 0;
		public const Int64 MAX_command = 255;
		public int command;
		public const string TYPE_path = "String";
		public const Int64 SIZE_path = 128;
		private string _path = "";
		public const string TYPE_offset = "uint32";
		public const Int64 MIN_offset = 0;
		public const Int64 MAX_offset = 4294967295;
		/// <summary>
		/// Held as Int64 so the whole uint32 range up to 4294967295 fits without going negative.
		/// </summary>
		public Int64 offset;
		public const byte FILESYSTEM = 0xF0;

		//implementation
		public string path{
			get{return _path;}
			// Truncates by character count to 128. A null value throws on Length.
			set{if(value.Length > 128){_path = value.Substring(0, 128);} else {_path = value;}}
		}
		
		//constructors
		public FileSystemDownloadMessage(){}
		
		public FileSystemDownloadMessage(byte[] buffer){
			// Only a buffer of exactly 133 bytes is accepted. fromBuffer takes a position for
			// larger buffers.
			if(buffer.Length != getSize()){
				throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
			}
			this.fromBuffer(buffer, 0);	
		}

		public FileSystemDownloadMessage(FileSystemDownloadMessage obj){
			this.fromObject(obj);
		}
		
		//generic methods
		public string getName(){
			return "FileSystemDownloadMessage";
		}
		
		public int getSize(){
			return SIZE;
		}
		
		public void fromObject(object obj){
			if(!(obj is FileSystemDownloadMessage)){
				throw new Exception("Wrong class type");
			} else {
				fromObject((FileSystemDownloadMessage)obj);
			}
		}
		
		public void fromObject(FileSystemDownloadMessage obj){
			command = obj.command;
			path = obj.path;
			offset = obj.offset;
		}

		public void fromBuffer(byte[] buffer, int position){
			// For example, position 5 needs a buffer of at least 138 bytes.
			if(position + getSize() > buffer.Length){
				throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
			}
			// The offsets advance 1, 128, 4 and must match the write order in getBuffer.
			command = Plugin.communication.NumberConvert.getUInt8(buffer, position);position+=1;
			path = Plugin.communication.NumberConvert.getString(buffer, position, 128);position+=128;
			offset = Plugin.communication.NumberConvert.getUInt32(buffer, position);position+=4;
		}

		public byte[] getBuffer(){
			List<byte> buffer = new List<byte>();
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(command));
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferString(path, 128));
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt32(offset));
			return buffer.ToArray();
		}

		public override bool Equals(Object obj){
			if(obj is FileSystemDownloadMessage){
				return this.Equals((FileSystemDownloadMessage)obj);
			}
			return false;
		}

		/// <summary>
		/// Path is compared as an ordinal, case-sensitive string.
		/// </summary>
		public bool Equals(FileSystemDownloadMessage obj){
			if(!command.Equals(obj.command)){return false;}
			if(!path.Equals(obj.path)){return false;}
			if(!offset.Equals(obj.offset)){return false;}
			return true;
		}

		public void setDefaultValues(){
			throw new Exception("No default values available for this message");
		}
	}
}
