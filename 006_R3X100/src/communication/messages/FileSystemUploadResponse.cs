using System;
using System.Collections.Generic;
using Plugin.communication;
namespace R3X_1_0_0.communication.messages {

	// Uploading Data from the Target to the R3X plugin (target upload)
	public class FileSystemUploadResponse:IMessageData, STHCommunication.data.IDataSerialize {

		//messagesize
		public new const int SIZE =  6;
		//checksum
		public new const uint CHECKSUM =  3348288296;
		public const byte FILESYSTEM  = 240;

		//type of command(variable)
		public const string TYPE_command = "uint8";
		//minimum value of command
		public const long   MIN_command =  0;
		//maximum value of command
		public const long   MAX_command =  255;
		//variable
		public int  command;

		//type of result(variable)
		public const string TYPE_result = "uint8";
		//minimum value of result
		public const long   MIN_result =  0;
		//maximum value of result
		public const long   MAX_result =  255;
		//variable
		public int result;

		//type of offset(variable)
		public const string TYPE_offset = "uint32";
		//minimum value of offset
		public const long   MIN_offset =  0;
		//maximum value of offset
		public const long   MAX_offset =  4294967295;
		//variable
		public long offset;

		//Constructor of FileSystemUploadResponse 
		public FileSystemUploadResponse() {
		}

		//Constructor of FileSystemUploadResponse with buffer
		public FileSystemUploadResponse(byte[]buffer) {
			if(buffer.Length!=getSize()){
				throw new Exception("messagesize("+getSize().ToString()+" bytes) not equal to buffersize("+buffer.Length.ToString()+" bytes)");
			}
			fromBuffer(buffer,0);
		}

		//Copyconstructor of FileSystemUploadResponse
		public FileSystemUploadResponse(FileSystemUploadResponse obj) {
			fromObject(obj);
		}

		//Name of message
		public string getName() {
			return "FileSystemUploadResponse";
		}

		//Size of message
		public int getSize() {
			return SIZE;
		}

		//Initialisation from object
		public void fromObject(object obj) {
			if (!(obj is FileSystemUploadResponse)) {
				throw new Exception("Wrong class type");
			}
			fromObject((FileSystemUploadResponse)obj);
		}

		//Initialisation from object type FileSystemUploadResponse
		public void fromObject(FileSystemUploadResponse obj) {
			command = obj.command;
			result = obj.result;
			offset = obj.offset;
		}

		//Initialisation from buffer without length checks => to get position,length and checksum
		public void fromBuffer(byte[] buffer, int position) {
			if(position+getSize()>buffer.Length){
				throw new Exception("buffersize("+buffer.Length.ToString()+" bytes) to small for message("+getSize().ToString()+" bytes)");
			}
			command = NumberConvert.getUInt8(buffer, position);
			position += 1;
			result = NumberConvert.getUInt8(buffer, position);
			position += 1;
			offset = NumberConvert.getUInt32(buffer, position);
			position += 4;
		}

		//Write values to buffer
		public byte[] getBuffer() {
			var buffer = new List<byte>();
			buffer.AddRange(NumberConvert.toBufferUInt8(command));
			buffer.AddRange(NumberConvert.toBufferUInt8(result));
			buffer.AddRange(NumberConvert.toBufferUInt32(offset));
			return buffer.ToArray();
		}

		//Check if message equals this instance of FileSystemUploadResponse
		public override bool Equals(object obj) {
			return (obj is FileSystemUploadResponse) && Equals((FileSystemUploadResponse)obj);
		}

		//Check if all variables of message equals this instance of FileSystemUploadResponse 
		public bool Equals(FileSystemUploadResponse obj) {
			if (command.Equals(obj.command)) {
				if (result.Equals(obj.result)) {
					if (offset.Equals(obj.offset)) {
						return true;
					}
				}
			}
			return false;
		}

		//Set all values of message to default values
		public void setDefaultValues() { 
			throw new Exception("No default values available for this message");
		}

	}

}
