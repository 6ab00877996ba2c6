using STHCommunication.data;

namespace R3X_1_0_0.communication.messages
{
    /// <summary>
    /// What every generated message of the R3X has: its name, a copy from another object of its class and its
    /// default values, beside the wire contract (size, buffer in and out).
    /// </summary>
    public interface IMessageData : IDataSerialize
    {
        string getName();

        void fromObject(object obj);

        /// <summary>Sets the message's default values (throws where the message has none).</summary>
        void setDefaultValues();
    }
}
