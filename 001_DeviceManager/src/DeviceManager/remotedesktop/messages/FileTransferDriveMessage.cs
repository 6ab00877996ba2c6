using System;
using System.Collections.Generic;

using Plugin.communication;

namespace DeviceManager.remotedesktop.messages {
    public class FileTransferDriveMessage {
        public const int SIZE = 0;
        //ActionIDs
        public const byte GET_DRIVE_INFO = 150;

        //Constructor
        public FileTransferDriveMessage() { }
        public FileTransferDriveMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public FileTransferDriveMessage(FileTransferDriveMessage obj) {
            fromObject(obj);
        }

        public string getName() {
            return "FileTransferDriveMessage";
        }

        public int getSize() {
            return SIZE;
        }

        public void fromObject(Object obj) {
            if(!(obj is FileTransferDriveMessage))
                throw new Exception("Wrong class type");
            fromObject((FileTransferDriveMessage)obj);
        }

        public void fromObject(FileTransferDriveMessage obj) {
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
            if(obj is FileTransferDriveMessage)
                return Equals((FileTransferDriveMessage)obj);
            else
                return false;
        }

        public bool Equals(FileTransferDriveMessage obj) {
            return true;
        }
        public void setDefaultValues() {
            throw new Exception("No default values available for this message");
        }
    }
}
