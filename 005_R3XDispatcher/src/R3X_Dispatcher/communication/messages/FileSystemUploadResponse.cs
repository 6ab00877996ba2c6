using System;
using System.Collections.Generic;
namespace R3X_Dispatcher.communication.messages
{
	/// <summary>
	/// Six-byte reply: command (1), result (1), then offset (4).
	/// </summary>
	public class FileSystemUploadResponse
	{
		//values
		public const int SIZE = 6;
		public const UInt32 CHECKSUM = 3348288296;
		public const string TYPE_command = "uint8";
		public const Int64 MIN_command = 0;
		public const Int64 MAX_command = 255;
		public int command;
		public const string TYPE_result = "uint8";
		public const Int64 MIN_result = 0;
		public const Int64 MAX_result = 255;
		public int result;
		public const string TYPE_offset = "uint32";
		public const Int64 MIN_offset = 0;
		public const Int64 MAX_offset = 4294967295;
		/// <summary>
		/// Int64 so the whole uint32 range fits without going negative.
		/// </summary>
		public Int64 offset;
		public const byte FILESYSTEM = 0xF0;

		//implementation
		//constructors
		public FileSystemUploadResponse(){}
		
		public FileSystemUploadResponse(byte[] buffer){
			// Only a buffer of exactly 6 bytes is accepted here.
			if(buffer.Length != getSize()){
				throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
			}
			this.fromBuffer(buffer, 0);	
		}

		public FileSystemUploadResponse(FileSystemUploadResponse obj){
			this.fromObject(obj);
		}
		
		//generic methods
		public string getName(){
			return "FileSystemUploadResponse";
		}
		
		public int getSize(){
			// Returns a literal instead of SIZE. Both must change together, or the size checks and
			// the layout disagree.
			return 6;
		}
		
		public void fromObject(object obj){
			if(!(obj is FileSystemUploadResponse)){
				throw new Exception("Wrong class type");
			} else {
				fromObject((FileSystemUploadResponse)obj);
			}
		}
		
		public void fromObject(FileSystemUploadResponse obj){
			command = obj.command;
			result = obj.result;
			offset = obj.offset;
		}

		public void fromBuffer(byte[] buffer, int position){
			// For example, position 2 needs a buffer of at least 8 bytes.
			if(position + getSize() > buffer.Length){
				throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
			}
			// Positions advance 1, 1, 4 and must match the write order in getBuffer.
			command = Plugin.communication.NumberConvert.getUInt8(buffer, position);position+=1;
			result = Plugin.communication.NumberConvert.getUInt8(buffer, position);position+=1;
			offset = Plugin.communication.NumberConvert.getUInt32(buffer, position);position+=4;
		}

		public byte[] getBuffer(){
			List<byte> buffer = new List<byte>();
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(command));
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(result));
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt32(offset));
			return buffer.ToArray();
		}

		public override bool Equals(Object obj){
			if(obj is FileSystemUploadResponse){
				return this.Equals((FileSystemUploadResponse)obj);
			}
			return false;
		}

		/// <summary>
		/// A null argument throws on obj.command, while the object overload returns false for null.
		/// </summary>
		public bool Equals(FileSystemUploadResponse obj){
			if(!command.Equals(obj.command)){return false;}
			if(!result.Equals(obj.result)){return false;}
			if(!offset.Equals(obj.offset)){return false;}
			return true;
		}

		public void setDefaultValues(){
			throw new Exception("No default values available for this message");
		}
	}
}
