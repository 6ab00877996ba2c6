using System;
using System.Collections.Generic;
namespace R3X_Dispatcher.communication.messages
{
	/// <summary>
	/// Request of 1163 bytes: command 1 + path 128 + offset 4 + total_size 4 + count 2 + data 1024.
	/// </summary>
	public class FileSystemUploadMessage
	{
		//values
		public const int SIZE = 1163;
		public const UInt32 CHECKSUM = 616903773;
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
		/// Int64 holds the full uint32 range up to 4294967295. total_size uses the same width.
		/// </summary>
		public Int64 offset;
		public const string TYPE_total_size = "uint32";
		public const Int64 MIN_total_size = 0;
		public const Int64 MAX_total_size = 4294967295;
		public Int64 total_size;
		public const string TYPE_count = "uint16";
		public const Int64 MIN_count = 0;
		public const Int64 MAX_count = 65535;
		public int count;
		public const string TYPE_data = "uint8";
		public const Int64 MIN_data = 0;
		public const Int64 MAX_data = 255;
		/// <summary>
		/// Always occupies 1024 bytes on the wire. count does not shorten data when writing or
		/// comparing.
		/// </summary>
		public byte[] data = new byte[1024];
		public const byte FILESYSTEM = 0xF0;

		//implementation
		public string path{
			get{return _path;}
			// Truncates by character count to 128. A null value throws on Length.
			set{if(value.Length > 128){_path = value.Substring(0, 128);} else {_path = value;}}
		}
		
		//constructors
		public FileSystemUploadMessage(){}
		
		public FileSystemUploadMessage(byte[] buffer){
			// Only a buffer of exactly 1163 bytes is accepted. fromBuffer takes a position for
			// larger buffers.
			if(buffer.Length != getSize()){
				throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
			}
			this.fromBuffer(buffer, 0);	
		}

		public FileSystemUploadMessage(FileSystemUploadMessage obj){
			this.fromObject(obj);
		}
		
		//generic methods
		public string getName(){
			return "FileSystemUploadMessage";
		}
		
		public int getSize(){
			return SIZE;
		}
		
		public void fromObject(object obj){
			if(!(obj is FileSystemUploadMessage)){
				throw new Exception("Wrong class type");
			} else {
				fromObject((FileSystemUploadMessage)obj);
			}
		}
		
		public void fromObject(FileSystemUploadMessage obj){
			command = obj.command;
			path = obj.path;
			offset = obj.offset;
			total_size = obj.total_size;
			count = obj.count;
			// Copies the array reference, so a copy shares its data bytes with the source object.
			data = obj.data;
		}

		public void fromBuffer(byte[] buffer, int position){
			// For example, position 7 needs a buffer of at least 1170 bytes.
			if(position + getSize() > buffer.Length){
				throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
			}
			// Positions advance 1, 128, 4, 4, 2, 1024. This order must match getBuffer exactly.
			command = Plugin.communication.NumberConvert.getUInt8(buffer, position);position+=1;
			path = Plugin.communication.NumberConvert.getString(buffer, position, 128);position+=128;
			offset = Plugin.communication.NumberConvert.getUInt32(buffer, position);position+=4;
			total_size = Plugin.communication.NumberConvert.getUInt32(buffer, position);position+=4;
			count = Plugin.communication.NumberConvert.getUInt16(buffer, position);position+=2;
			data = Plugin.communication.NumberConvert.getBuffer(buffer, position, 1024);position+=1024;
		}

		public byte[] getBuffer(){
			List<byte> buffer = new List<byte>();
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(command));
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferString(path, 128));
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt32(offset));
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt32(total_size));
			buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(count));
			buffer.AddRange(Plugin.communication.NumberConvert.toBuffer(data, 1024));
			return buffer.ToArray();
		}

		public override bool Equals(Object obj){
			if(obj is FileSystemUploadMessage){
				return this.Equals((FileSystemUploadMessage)obj);
			}
			return false;
		}

		public bool Equals(FileSystemUploadMessage obj){
			if(!command.Equals(obj.command)){return false;}
			if(!path.Equals(obj.path)){return false;}
			if(!offset.Equals(obj.offset)){return false;}
			if(!total_size.Equals(obj.total_size)){return false;}
			if(!count.Equals(obj.count)){return false;}
			// Compares element by element, so separate arrays with equal bytes count as equal.
			if(!System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(data, obj.data)){return false;}
			return true;
		}

		public void setDefaultValues(){
			throw new Exception("No default values available for this message");
		}
	}
}
