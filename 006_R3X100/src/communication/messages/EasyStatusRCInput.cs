using System;
using System.Collections.Generic;
using Plugin.communication;
namespace R3X_1_0_0.communication.messages {

	//::EASYCONTROL-CMD::
	public class EasyStatusRCInput:IMessageData, STHCommunication.data.IDataSerialize {

		//messagesize
		public new const int SIZE =  8;
		//checksum
		public new const uint CHECKSUM =  1539269272;

		//type of type(variable)
		public const string TYPE_type = "uint8";
		//minimum value of type
		public const long   MIN_type =  0;
		//maximum value of type
		public const long   MAX_type =  255;
		//variable
		public int  type;

		//type of state(variable)
		public const string TYPE_state = "uint8";
		//minimum value of state
		public const long   MIN_state =  0;
		//maximum value of state
		public const long   MAX_state =  255;
		//variable
		public int state;

		//type of frequency(variable)
		public const string TYPE_frequency = "uint16";
		//minimum value of frequency
		public const long   MIN_frequency =  0;
		//maximum value of frequency
		public const long   MAX_frequency =  65535;
		//variable
		public int frequency;

		//type of receivecount(variable)
		public const string TYPE_receivecount = "uint32";
		//minimum value of receivecount
		public const long   MIN_receivecount =  0;
		//maximum value of receivecount
		public const long   MAX_receivecount =  4294967295;
		//variable
		public long receivecount;

		//Constructor of EasyStatusRCInput 
		public EasyStatusRCInput() {
		}

		//Constructor of EasyStatusRCInput with buffer
		public EasyStatusRCInput(byte[]buffer) {
			if(buffer.Length!=getSize()){
				throw new Exception("messagesize("+getSize().ToString()+" bytes) not equal to buffersize("+buffer.Length.ToString()+" bytes)");
			}
			fromBuffer(buffer,0);
		}

		//Copyconstructor of EasyStatusRCInput
		public EasyStatusRCInput(EasyStatusRCInput obj) {
			fromObject(obj);
		}

		//Name of message
		public string getName() {
			return "EasyStatusRCInput";
		}

		//Size of message
		public int getSize() {
			return SIZE;
		}

		//Initialisation from object
		public void fromObject(object obj) {
			if (!(obj is EasyStatusRCInput)) {
				throw new Exception("Wrong class type");
			}
			fromObject((EasyStatusRCInput)obj);
		}

		//Initialisation from object type EasyStatusRCInput
		public void fromObject(EasyStatusRCInput obj) {
			type = obj.type;
			state = obj.state;
			frequency = obj.frequency;
			receivecount = obj.receivecount;
		}

		//Initialisation from buffer without length checks => to get position,length and checksum
		public void fromBuffer(byte[] buffer, int position) {
			if(position+getSize()>buffer.Length){
				throw new Exception("buffersize("+buffer.Length.ToString()+" bytes) to small for message("+getSize().ToString()+" bytes)");
			}
			type = NumberConvert.getUInt8(buffer, position);
			position += 1;
			state = NumberConvert.getUInt8(buffer, position);
			position += 1;
			frequency = NumberConvert.getUInt16(buffer, position);
			position += 2;
			receivecount = NumberConvert.getUInt32(buffer, position);
			position += 4;
		}

		//Write values to buffer
		public byte[] getBuffer() {
			var buffer = new List<byte>();
			buffer.AddRange(NumberConvert.toBufferUInt8(type));
			buffer.AddRange(NumberConvert.toBufferUInt8(state));
			buffer.AddRange(NumberConvert.toBufferUInt16(frequency));
			buffer.AddRange(NumberConvert.toBufferUInt32(receivecount));
			return buffer.ToArray();
		}

		//Check if message equals this instance of EasyStatusRCInput
		public override bool Equals(object obj) {
			return (obj is EasyStatusRCInput) && Equals((EasyStatusRCInput)obj);
		}

		//Check if all variables of message equals this instance of EasyStatusRCInput 
		public bool Equals(EasyStatusRCInput obj) {
			if (type.Equals(obj.type)) {
				if (state.Equals(obj.state)) {
					if (frequency.Equals(obj.frequency)) {
						if (receivecount.Equals(obj.receivecount)) {
							return true;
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

	}

}
