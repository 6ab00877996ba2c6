// Stand-in for the vendor's control library (STHControlsR3X_1_0_0), which is not in the repository: a data component,
// one value of a registered data provider with its name (description as tooltip) and an editor: a combo box of the
// allowed values where the provider names them, else a number limited to the provider's minimum and maximum.
// A change goes to the provider at once.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using STHControls.component.data.provider;

namespace STHControls.control
{
    public class DataComponent : Grid
    {
        private readonly IDataProvider provider;
        private readonly string key;
        private readonly long[] values;
        private readonly ComboBox list;
        private readonly TextBox number;
        private bool showing;

        /// <param name="key">the value's key at the provider</param>
        /// <param name="nameKey">the key of its name, description and item names (default: key)</param>
        /// <param name="providerName">the provider's name in DataProvider</param>
        public DataComponent(string key, string nameKey = null, string providerName = "default")
        {
            this.key = key;
            nameKey = nameKey ?? key;
            provider = DataProvider.getProvider(providerName);
            Margin = new Thickness(0, 1, 0, 1);
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(260) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });

            string name = provider.getName(nameKey), description = provider.getDescription(nameKey);
            Children.Add(new TextBlock { Text = name == "" ? key : name, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
            if (description != "")
                ToolTip = description;

            values = STHControlManager.DATACOMPONENT_COMBOBOX_AUTOFILL ? provider.getConstrsaintValues(key) : new long[0];
            Control editor;
            if (values.Length > 0)
            {
                editor = list = new ComboBox();
                foreach (long value in values)
                {
                    string item = provider.getItemName(nameKey, value);
                    list.Items.Add(item == "" ? value.ToString() : item);
                }
                list.SelectionChanged += (sender, e) =>
                {
                    if (!showing && list.SelectedIndex >= 0)
                        provider.setValue(key, values[list.SelectedIndex]);
                };
            }
            else
            {
                editor = number = new TextBox { ToolTip = provider.getMinValue(key) + " … " + provider.getMaxValue(key) };
                number.LostKeyboardFocus += (sender, e) => commit();
                number.KeyDown += (sender, e) => { if (e.Key == Key.Enter) commit(); };
            }
            SetColumn(editor, 1);
            Children.Add(editor);
            show();

            if (STHControlManager.DATACOMPONENT_AUTOUPDATE == AutoUpdate.ENABLED)
            {
                Loaded += (sender, e) => provider.ValueChange += OnValueChange;
                Unloaded += (sender, e) => provider.ValueChange -= OnValueChange;
            }
        }

        private void OnValueChange(object sender, ValueChangeEventArgs e)
        {
            if (e.Key == null || e.Key == key)
                show();
        }

        private void show()
        {
            showing = true;
            long value = provider.getValue(key);
            if (list != null)
                list.SelectedIndex = Array.IndexOf(values, value);
            else
                number.Text = value.ToString();
            showing = false;
        }

        /// <summary>Sends a typed number, limited to the provider's range, to the provider; anything else shows the value again.</summary>
        private void commit()
        {
            long value;
            if (long.TryParse(number.Text.Trim(), out value))
            {
                value = Math.Max(provider.getMinValue(key), Math.Min(provider.getMaxValue(key), value));
                if (value != provider.getValue(key))
                    provider.setValue(key, value);
            }
            show();
        }
    }
}
