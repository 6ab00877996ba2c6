using System;
using System.Collections;
using System.Collections.Generic;
using Plugin.communication;
namespace R3X_1_0_0.communication.messages {

	// Uploading Data from the Target to the R3X plugin (target upload)
	public class FileSystemUploadMessage:IMessageData, STHCommunication.data.IDataSerialize {

		//messagesize
		public new const int SIZE =  1163;
		//checksum
		public new const uint CHECKSUM =  616903773;
		public const byte FILESYSTEM  = 240;

		//type of command(variable)
		public const string TYPE_command = "uint8";
		//minimum value of command
		public const long   MIN_command =  0;
		//maximum value of command
		public const long   MAX_command =  255;
		//variable
		public int  command;

		//type of path(variable)
		public const string TYPE_path = "String";
		//size of path
		public const  long SIZE_path = 128;
		//variable
		private string _path ="";

		//type of offset(variable)
		public const string TYPE_offset = "uint32";
		//minimum value of offset
		public const long   MIN_offset =  0;
		//maximum value of offset
		public const long   MAX_offset =  4294967295;
		//variable
		public long offset;

		//type of total_size(variable)
		public const string TYPE_total_size = "uint32";
		//minimum value of total_size
		public const long   MIN_total_size =  0;
		//maximum value of total_size
		public const long   MAX_total_size =  4294967295;
		//variable
		public long total_size;

		//type of count(variable)
		public const string TYPE_count = "uint16";
		//minimum value of count
		public const long   MIN_count =  0;
		//maximum value of count
		public const long   MAX_count =  65535;
		//variable
		public int count;

		//type of data(variable)
		public const string TYPE_data = "uint8";
		//minimum value of data
		public const long   MIN_data =  0;
		//maximum value of data
		public const long   MAX_data =  255;
		public byte[] data = new byte[1024];

		//Constructor of FileSystemUploadMessage 
		public FileSystemUploadMessage() {
		}

		//Constructor of FileSystemUploadMessage with buffer
		public FileSystemUploadMessage(byte[]buffer) {
			if(buffer.Length!=getSize()){
				throw new Exception("messagesize("+getSize().ToString()+" bytes) not equal to buffersize("+buffer.Length.ToString()+" bytes)");
			}
			fromBuffer(buffer,0);
		}

		//Copyconstructor of FileSystemUploadMessage
		public FileSystemUploadMessage(FileSystemUploadMessage obj) {
			fromObject(obj);
		}

		//Name of message
		public string getName() {
			return "FileSystemUploadMessage";
		}

		//Size of message
		public int getSize() {
			return SIZE;
		}

		//Initialisation from object
		public void fromObject(object obj) {
			if (!(obj is FileSystemUploadMessage)) {
				throw new Exception("Wrong class type");
			}
			fromObject((FileSystemUploadMessage)obj);
		}

		//Initialisation from object type FileSystemUploadMessage
		public void fromObject(FileSystemUploadMessage obj) {
			command = obj.command;
			path = obj.path;
			offset = obj.offset;
			total_size = obj.total_size;
			count = obj.count;
			data = (byte[])obj.data.Clone();
		}

		//Initialisation from buffer without length checks => to get position,length and checksum
		public void fromBuffer(byte[] buffer, int position) {
			if(position+getSize()>buffer.Length){
				throw new Exception("buffersize("+buffer.Length.ToString()+" bytes) to small for message("+getSize().ToString()+" bytes)");
			}
			command = NumberConvert.getUInt8(buffer, position);
			position += 1;
			path = NumberConvert.getString(buffer, position,128);
			position += 128;
			offset = NumberConvert.getUInt32(buffer, position);
			position += 4;
			total_size = NumberConvert.getUInt32(buffer, position);
			position += 4;
			count = NumberConvert.getUInt16(buffer, position);
			position += 2;
			data = NumberConvert.getBuffer(buffer, position,1024);
			position += 1024;
		}

		//Write values to buffer
		public byte[] getBuffer() {
			var buffer = new List<byte>();
			buffer.AddRange(NumberConvert.toBufferUInt8(command));
			buffer.AddRange(NumberConvert.toBufferString(path, 128));
			buffer.AddRange(NumberConvert.toBufferUInt32(offset));
			buffer.AddRange(NumberConvert.toBufferUInt32(total_size));
			buffer.AddRange(NumberConvert.toBufferUInt16(count));
			buffer.AddRange(NumberConvert.toBuffer(data, 1024));
			return buffer.ToArray();
		}

		//Check if message equals this instance of FileSystemUploadMessage
		public override bool Equals(object obj) {
			return (obj is FileSystemUploadMessage) && Equals((FileSystemUploadMessage)obj);
		}

		//Check if all variables of message equals this instance of FileSystemUploadMessage 
		public bool Equals(FileSystemUploadMessage obj) {
			if (command.Equals(obj.command)) {
				if (path.Equals(obj.path)) {
					if (offset.Equals(obj.offset)) {
						if (total_size.Equals(obj.total_size)) {
							if (count.Equals(obj.count)) {
								if (StructuralComparisons.StructuralEqualityComparer.Equals(data, obj.data)) {
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		//Set all values of message to default values
		public void setDefaultValues() { 
			throw new Exception("No default values available for this message");
		}

		//setter for path
		public string path { 
			get {
				return _path; 
			}
			set {
				if(value.Length>128) {
					_path=value.Substring(0,128);
				} else {
					_path= value;
				}
			}
		}

	}

}
