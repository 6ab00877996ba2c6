using System;
using System.Collections.Generic;
namespace R3X_Dispatcher.communication.messages
{
	/// <summary>
	/// Two-byte reply: the command byte, then the result byte.
	/// </summary>
	public class FileSystemDeleteDirResponse
	{
		//values
		public const int SIZE = 2;
		public const UInt32 CHECKSUM = 16604037;
		public const string TYPE_command = "uint8";
		public const Int64 MIN_command = 0;
		public const Int64 MAX_command = 255;
		public int command;
		public const string TYPE_result = "uint8";
		public const Int64 MIN_result = 0;
		public const Int64 MAX_result = 255;
		public int result;
		public const byte FILESYSTEM = 0xF0;

		//implementation
		//constructors
		public FileSystemDeleteDirResponse(){}
		
		public FileSystemDeleteDirResponse(byte[] buffer){
			// Only a buffer of exactly 2 bytes is accepted here.
			if(buffer.Length != getSize()){
				throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
			}
			this.fromBuffer(buffer, 0);	
		}

		public FileSystemDeleteDirResponse(FileSystemDeleteDirResponse obj){
			this.fromObject(obj);
		}
		
		//generic methods
		public string getName(){
			return "FileSystemDeleteDirResponse";
		}
		
		public int getSize(){
			// Returns a literal instead of SIZE. Both must change together, or the size checks and
			// the layout disagree.
			return 2;
		}
		
		public void fromObject(object obj){
			if(!(obj is FileSystemDeleteDirResponse)){
				throw new Exception("Wrong class type");
			} else {
				fromObject((FileSystemDeleteDirResponse)obj);
			}
		}
		
		public void fromObject(FileSystemDeleteDirResponse obj){
			command = obj.command;
			result = obj.result;
		}

		public void fromBuffer(byte[] buffer, int position){
			// For example, a position of 1 needs a buffer of at least 3 bytes.
			if(position + getSize() > buffer.Length){
				throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
			}
			// Read order must mirror getBuffer: command first, then result.
			command = Plugin.communication.NumberConvert.getUInt8(buffer, position);position+=1;
			result = Plugin.communication.NumberConvert.getUInt8(buffer, position);position+=1;
		}

		public byte[] getBuffer(){
			List<byte> buffer = new List<byte>();
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(command));
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(result));
			return buffer.ToArray();
		}

		public override bool Equals(Object obj){
			if(obj is FileSystemDeleteDirResponse){
				return this.Equals((FileSystemDeleteDirResponse)obj);
			}
			return false;
		}

		/// <summary>
		/// A null argument throws on obj.command, while the object overload returns false for null.
		/// </summary>
		public bool Equals(FileSystemDeleteDirResponse obj){
			if(!command.Equals(obj.command)){return false;}
			if(!result.Equals(obj.result)){return false;}
			return true;
		}

		public void setDefaultValues(){
			throw new Exception("No default values available for this message");
		}
	}
}
