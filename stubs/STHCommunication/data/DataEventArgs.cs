// Stand-in for the vendor's STHCommunication.data event arguments (VALLATECCommunicationR3X_1_0_0):
// DataEventArgs (the data as a whole was taken over) and DataChangedEventArgs (one value changed).
using System;

namespace STHCommunication.data
{
    public class DataEventArgs : EventArgs
    {
    }

    public class DataChangedEventArgs : EventArgs
    {
        public DataChangedEventArgs(string changedKey, object changedValue)
        {
            ChangedKey = changedKey;
            ChangedValue = changedValue;
        }

        /// <summary>Dotted path of the changed value, null when every value may have changed.</summary>
        public string ChangedKey { get; private set; }

        public object ChangedValue { get; private set; }
    }
}
