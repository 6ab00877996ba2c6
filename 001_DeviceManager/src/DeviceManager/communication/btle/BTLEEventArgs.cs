using System;

namespace DeviceManager.communication.btle
{
    /// <summary>
    /// Event data for a BTLE device; setters are internal, so only this assembly fills them.
    /// </summary>
    public class BTLEEventArgs : EventArgs
    {
        public String BTLEName { get; internal set; }
        public UInt64 BTLEAddress { get; internal set; }
        public String BTLEAddressString { get; internal set; }
        /// <summary>
        /// Signed, since dBm readings are usually negative.
        /// </summary>
        public Int16 BTLESignalStrengthInDBm { get; internal set; }
    }
}
