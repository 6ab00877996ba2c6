using System;
using System.Collections.Generic;
using Plugin.communication;
namespace R3X_1_0_0.communication.messages {

	public class FileSystemCreateDirResponse:IMessageData, STHCommunication.data.IDataSerialize {

		//messagesize
		public new const int SIZE =  2;
		//checksum
		public new const uint CHECKSUM =  16604037;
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

		//Constructor of FileSystemCreateDirResponse 
		public FileSystemCreateDirResponse() {
		}

		//Constructor of FileSystemCreateDirResponse with buffer
		public FileSystemCreateDirResponse(byte[]buffer) {
			if(buffer.Length!=getSize()){
				throw new Exception("messagesize("+getSize().ToString()+" bytes) not equal to buffersize("+buffer.Length.ToString()+" bytes)");
			}
			fromBuffer(buffer,0);
		}

		//Copyconstructor of FileSystemCreateDirResponse
		public FileSystemCreateDirResponse(FileSystemCreateDirResponse obj) {
			fromObject(obj);
		}

		//Name of message
		public string getName() {
			return "FileSystemCreateDirResponse";
		}

		//Size of message
		public int getSize() {
			return SIZE;
		}

		//Initialisation from object
		public void fromObject(object obj) {
			if (!(obj is FileSystemCreateDirResponse)) {
				throw new Exception("Wrong class type");
			}
			fromObject((FileSystemCreateDirResponse)obj);
		}

		//Initialisation from object type FileSystemCreateDirResponse
		public void fromObject(FileSystemCreateDirResponse obj) {
			command = obj.command;
			result = obj.result;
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
		}

		//Write values to buffer
		public byte[] getBuffer() {
			var buffer = new List<byte>();
			buffer.AddRange(NumberConvert.toBufferUInt8(command));
			buffer.AddRange(NumberConvert.toBufferUInt8(result));
			return buffer.ToArray();
		}

		//Check if message equals this instance of FileSystemCreateDirResponse
		public override bool Equals(object obj) {
			return (obj is FileSystemCreateDirResponse) && Equals((FileSystemCreateDirResponse)obj);
		}

		//Check if all variables of message equals this instance of FileSystemCreateDirResponse 
		public bool Equals(FileSystemCreateDirResponse obj) {
			if (command.Equals(obj.command)) {
				if (result.Equals(obj.result)) {
					return true;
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
