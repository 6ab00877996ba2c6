using System;
using System.Collections.Generic;
using Plugin.communication;
namespace R3X_1_0_0.communication.messages {

	public class FileSystemCreateDirMessage:IMessageData, STHCommunication.data.IDataSerialize {

		//messagesize
		public new const int SIZE =  129;
		//checksum
		public new const uint CHECKSUM =  3221230527;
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

		//Constructor of FileSystemCreateDirMessage 
		public FileSystemCreateDirMessage() {
		}

		//Constructor of FileSystemCreateDirMessage with buffer
		public FileSystemCreateDirMessage(byte[]buffer) {
			if(buffer.Length!=getSize()){
				throw new Exception("messagesize("+getSize().ToString()+" bytes) not equal to buffersize("+buffer.Length.ToString()+" bytes)");
			}
			fromBuffer(buffer,0);
		}

		//Copyconstructor of FileSystemCreateDirMessage
		public FileSystemCreateDirMessage(FileSystemCreateDirMessage obj) {
			fromObject(obj);
		}

		//Name of message
		public string getName() {
			return "FileSystemCreateDirMessage";
		}

		//Size of message
		public int getSize() {
			return SIZE;
		}

		//Initialisation from object
		public void fromObject(object obj) {
			if (!(obj is FileSystemCreateDirMessage)) {
				throw new Exception("Wrong class type");
			}
			fromObject((FileSystemCreateDirMessage)obj);
		}

		//Initialisation from object type FileSystemCreateDirMessage
		public void fromObject(FileSystemCreateDirMessage obj) {
			command = obj.command;
			path = obj.path;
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
		}

		//Write values to buffer
		public byte[] getBuffer() {
			var buffer = new List<byte>();
			buffer.AddRange(NumberConvert.toBufferUInt8(command));
			buffer.AddRange(NumberConvert.toBufferString(path, 128));
			return buffer.ToArray();
		}

		//Check if message equals this instance of FileSystemCreateDirMessage
		public override bool Equals(object obj) {
			return (obj is FileSystemCreateDirMessage) && Equals((FileSystemCreateDirMessage)obj);
		}

		//Check if all variables of message equals this instance of FileSystemCreateDirMessage 
		public bool Equals(FileSystemCreateDirMessage obj) {
			if (command.Equals(obj.command)) {
				if (path.Equals(obj.path)) {
					return true;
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
