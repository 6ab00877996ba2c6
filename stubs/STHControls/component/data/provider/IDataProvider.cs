// Stand-in for the vendor's control library (STHControls / VALLATECControlsR3X_1_0_0), which is not in the repository:
// the contract between the data-bound controls and a provider of named values (R3X's UIDataProvider is "default").
using System;

namespace STHControls.component.data.provider
{
    public interface IDataProvider
    {
        string getProviderName();

        string getName(string key);

        string getDescription(string key);

        string getItemName(string key, long id);

        string getItemDescription(string key, long id);

        long getValue(string key);

        void setValue(string key, long value);

        long getMinValue(string key);

        long getMaxValue(string key);

        long getDefaultValue(string key);

        long[] getConstrsaintValues(string key);

        event EventHandler<ValueChangeEventArgs> ValueChange;
    }

    public class ValueChangeEventArgs : EventArgs
    {
        public ValueChangeEventArgs(string key, long value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>The changed value's key, null when every value may have changed.</summary>
        public string Key { get; private set; }

        public long Value { get; private set; }
    }
}
