using System;
using System.Collections.Generic;

using Plugin.communication;

namespace DeviceManager.remotedesktop.messages {
    public class FileTransferMessage {
        public const int SIZE = 0;
        //ActionIDs
        public const byte CREATE_FOLDER = 153;
        public const byte DELETE_FILE_OR_FOLDER = 154;
        public const byte RENAME_FILE_OR_FOLDER = 155;

        //Constructor
        public FileTransferMessage() { }
        public FileTransferMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public FileTransferMessage(FileTransferMessage obj) {
            fromObject(obj);
        }

        public string getName() {
            return "FileTransferMessage";
        }

        public int getSize() {
            return SIZE;
        }

        public void fromObject(Object obj) {
            if(!(obj is FileTransferMessage))
                throw new Exception("Wrong class type");
            fromObject((FileTransferMessage)obj);
        }

        public void fromObject(FileTransferMessage obj) {
        }

        public void fromBuffer(byte[] buffer, int position) {
            if(position + getSize() > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
        }

        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            return buffer.ToArray();
        }

        public override bool Equals(object obj) {
            if(obj is FileTransferMessage)
                return Equals((FileTransferMessage)obj);
            else
                return false;
        }

        public bool Equals(FileTransferMessage obj) {
            return true;
        }
        public void setDefaultValues() {
            throw new Exception("No default values available for this message");
        }
    }
}
