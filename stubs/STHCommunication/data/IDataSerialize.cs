// Stand-in for the vendor's STHCommunication.data.IDataSerialize (VALLATECCommunicationR3X_1_0_0 /
// STHCommunicationR3X_1_0_0): the wire contract of the generated messages.

namespace STHCommunication.data
{
    public interface IDataSerialize
    {
        /// <summary>Size of the message on the wire, in bytes.</summary>
        int getSize();

        /// <summary>Reads the message from the buffer, starting at position.</summary>
        void fromBuffer(byte[] buffer, int position);

        /// <summary>The message as it goes on the wire.</summary>
        byte[] getBuffer();
    }
}
