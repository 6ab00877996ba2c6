using System;
using System.Collections.Generic;

using Plugin.communication;

namespace DeviceManager.remotedesktop.messages {
    public class FileTransferStructureMessage {
        public const int SIZE = 0;
        //ActionIDs
        public const byte GET_DIRECTORY_STRUCTURE = 151;

        //Constructor
        public FileTransferStructureMessage() { }
        public FileTransferStructureMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public FileTransferStructureMessage(FileTransferStructureMessage obj) {
            fromObject(obj);
        }

        public string getName() {
            return "FileTransferStructureMessage";
        }

        public int getSize() {
            return SIZE;
        }

        public void fromObject(Object obj) {
            if(!(obj is FileTransferStructureMessage))
                throw new Exception("Wrong class type");
            fromObject((FileTransferStructureMessage)obj);
        }

        public void fromObject(FileTransferStructureMessage obj) {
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
            if(obj is FileTransferStructureMessage)
                return Equals((FileTransferStructureMessage)obj);
            else
                return false;
        }

        public bool Equals(FileTransferStructureMessage obj) {
            return true;
        }
        public void setDefaultValues() {
            throw new Exception("No default values available for this message");
        }
    }
}
