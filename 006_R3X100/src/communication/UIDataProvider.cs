/*
 * Adapts the generic message-data provider over Configuration for the UI. It looks up display
 * names and descriptions in the string resources, and it turns the base class's DataChanged
 * notifications into ValueChange events delivered through the dispatcher passed to the
 * constructor. R3XDevice creates it in setDispatcher and routes all configuration value access
 * through it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using STHCommunication.messagedata;
using STHControls.component.data.provider;
using R3X_1_0_0.util;
using R3X_1_0_0.communication.messages;
using STHControls.util;

namespace R3X_1_0_0.communication
{
    public class UIDataProvider : MessageDataProvider<Configuration>, IDataProvider
    {

        /// <summary>
        /// Holds the ValueChange subscribers and raises them through the dispatcher; the
        /// ValueChange event adds and removes handlers directly on its Handler.
        /// </summary>
        DispatcherEventHandler<ValueChangeEventArgs> valueChange;

        public UIDataProvider(Configuration config, Dispatcher dispatcher) : base(config)
        {
            this.valueChange = new DispatcherEventHandler<ValueChangeEventArgs>(this, dispatcher);
            this.DataChanged += new EventHandler<STHCommunication.data.DataChangedEventArgs>(OnDataChanged);
        }

        public string getProviderName()
        {
            return "default";
        }
        
        public string getName(string key)
        {
            return StringResource.getString(key);
        }

        public string getDescription(string key)
        {
            // A description's resource key is the key with ".info" appended.
            return StringResource.getString(key + ".info");
        }
        
        public string getItemName(string key, long id)
        {
            // Item keys join key and id with an underscore, e.g. key "mode" and id 2 give
            // "mode_2", which getName then looks up.
            string reskey = key + "_" + id.ToString();
            return getName(reskey);
        }

        public string getItemDescription(string key, long id)
        {
            string reskey = key + "_" + id.ToString();
            return getDescription(reskey);
        }

        private void OnDataChanged(object sender, STHCommunication.data.DataChangedEventArgs e)
        {
            if (valueChange != null)
            {
                // ChangedValue is unboxed as long, so a data change must carry a boxed long value.
                var args = new ValueChangeEventArgs(e.ChangedKey, (long)e.ChangedValue);
                valueChange.fireEvent(args);
            }
        }
       
        public long getValue(string key)
        {
            return this.getAttributeLong(key).Value;
        }

        public void setValue(string key, long value)
        {
            this.setAttribute(key, value);
        }

        public long getMinValue(string key)
        {
            return this.getConstraintMinValue(key);
        }

        public long getMaxValue(string key)
        {
            return this.getConstraintMaxValue(key);
        }

        public long getDefaultValue(string key)
        {
           return this.getDefaultValueLong(key);
        }

        // nur werte abfragen die erlaubt sind
        public long[] getConstrsaintValues(string key)
        {
            // Returns a new array of the allowed values.
            return this.getConstraintValues(key).ToArray();
        }

        public event EventHandler<ValueChangeEventArgs> ValueChange
        {
            add { this.valueChange.Handler += value; }
            remove { this.valueChange.Handler -= value; }
        }
    }

}
