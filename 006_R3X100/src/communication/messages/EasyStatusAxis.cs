using System;
using System.Collections.Generic;
using Plugin.communication;
namespace R3X_1_0_0.communication.messages {

	//::EASYCONTROL-CMD::
	public class EasyStatusAxis:IMessageData, STHCommunication.data.IDataSerialize {

		//messagesize
		public new const int SIZE =  8;
		//checksum
		public new const uint CHECKSUM =  3978694161;

		//type of rcinput(variable)
		public const string TYPE_rcinput = "int8";
		//minimum value of rcinput
		public const long   MIN_rcinput =  -128;
		//maximum value of rcinput
		public const long   MAX_rcinput =  127;
		//variable
		public int  rcinput;

		//type of gain(variable)
		public const string TYPE_gain = "uint8";
		//minimum value of gain
		public const long   MIN_gain =  0;
		//maximum value of gain
		public const long   MAX_gain =  255;
		//variable
		public int gain;

		//type of gyro(variable)
		public const string TYPE_gyro = "int16";
		//minimum value of gyro
		public const long   MIN_gyro =  -32768;
		//maximum value of gyro
		public const long   MAX_gyro =  32767;
		//variable
		public int gyro;

		//type of integrator(variable)
		public const string TYPE_integrator = "int32";
		//minimum value of integrator
		public const long   MIN_integrator =  -2147483648;
		//maximum value of integrator
		public const long   MAX_integrator =  2147483647;
		//variable
		public long integrator;

		//Constructor of EasyStatusAxis 
		public EasyStatusAxis() {
		}

		//Constructor of EasyStatusAxis with buffer
		public EasyStatusAxis(byte[]buffer) {
			if(buffer.Length!=getSize()){
				throw new Exception("messagesize("+getSize().ToString()+" bytes) not equal to buffersize("+buffer.Length.ToString()+" bytes)");
			}
			fromBuffer(buffer,0);
		}

		//Copyconstructor of EasyStatusAxis
		public EasyStatusAxis(EasyStatusAxis obj) {
			fromObject(obj);
		}

		//Name of message
		public string getName() {
			return "EasyStatusAxis";
		}

		//Size of message
		public int getSize() {
			return SIZE;
		}

		//Initialisation from object
		public void fromObject(object obj) {
			if (!(obj is EasyStatusAxis)) {
				throw new Exception("Wrong class type");
			}
			fromObject((EasyStatusAxis)obj);
		}

		//Initialisation from object type EasyStatusAxis
		public void fromObject(EasyStatusAxis obj) {
			rcinput = obj.rcinput;
			gain = obj.gain;
			gyro = obj.gyro;
			integrator = obj.integrator;
		}

		//Initialisation from buffer without length checks => to get position,length and checksum
		public void fromBuffer(byte[] buffer, int position) {
			if(position+getSize()>buffer.Length){
				throw new Exception("buffersize("+buffer.Length.ToString()+" bytes) to small for message("+getSize().ToString()+" bytes)");
			}
			rcinput = NumberConvert.getInt8(buffer, position);
			position += 1;
			gain = NumberConvert.getUInt8(buffer, position);
			position += 1;
			gyro = NumberConvert.getInt16(buffer, position);
			position += 2;
			integrator = NumberConvert.getInt32(buffer, position);
			position += 4;
		}

		//Write values to buffer
		public byte[] getBuffer() {
			var buffer = new List<byte>();
			buffer.AddRange(NumberConvert.toBufferInt8(rcinput));
			buffer.AddRange(NumberConvert.toBufferUInt8(gain));
			buffer.AddRange(NumberConvert.toBufferInt16(gyro));
			buffer.AddRange(NumberConvert.toBufferInt32(integrator));
			return buffer.ToArray();
		}

		//Check if message equals this instance of EasyStatusAxis
		public override bool Equals(object obj) {
			return (obj is EasyStatusAxis) && Equals((EasyStatusAxis)obj);
		}

		//Check if all variables of message equals this instance of EasyStatusAxis 
		public bool Equals(EasyStatusAxis obj) {
			if (rcinput.Equals(obj.rcinput)) {
				if (gain.Equals(obj.gain)) {
					if (gyro.Equals(obj.gyro)) {
						if (integrator.Equals(obj.integrator)) {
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
