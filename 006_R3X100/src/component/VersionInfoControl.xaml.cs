/*
 * Code-behind for a form that shows the fields of a VersionMessage in text boxes and builds a new
 * VersionMessage from the boxes' text. The setter formats each field, and the getter parses the
 * boxes with the same layout. A click on the save button is passed on as SaveClick, with this
 * control as the sender.
 */
using R3X_1_0_0.communication.messages;
using System;
using System.Windows;
using System.Windows.Controls;

namespace R3X_1_0_0.component
{
    public partial class VersionInfoControl : UserControl
    {
        /// <summary>
        /// Raised with the click's routed event args; the control does nothing else on save.
        /// </summary>
        public event EventHandler SaveClick;

        public VersionInfoControl()
        {
            InitializeComponent();
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            if (SaveClick != null)
                SaveClick(this, e);
        }

        /// <summary>
        /// The getter throws FormatException or OverflowException from Convert.ToInt32 when a box
        /// holds text that is not a number in range.
        /// </summary>
        public VersionMessage VersionInfo
        {
           
            get
            {
                var version = new VersionMessage();
                version.device = Convert.ToInt32(deviceid.Text);
                version.hardware_major = Convert.ToInt32(hardwaremajor.Text);
                version.hardware_minor = Convert.ToInt32(hardwareminor.Text);
                version.bootloader_major = Convert.ToInt32(bootloadermajor.Text);
                version.bootloader_minor = Convert.ToInt32(bootloaderminor.Text);
                // The serial number is read as hexadecimal to match the setter's X8 format: 255 is
                // shown as 000000FF and parsed back to 255.
                version.serialnumber = Convert.ToInt32(serialnummer.Text, 16);
              
                // The boxes option1 to option7 map to options[0] to options[6].
                version.options[0] = Convert.ToInt32(option1.Text);
                version.options[1] = Convert.ToInt32(option2.Text);
                version.options[2] = Convert.ToInt32(option3.Text);
                version.options[3] = Convert.ToInt32(option4.Text);
                version.options[4] = Convert.ToInt32(option5.Text);
                version.options[5] = Convert.ToInt32(option6.Text);
                version.options[6] = Convert.ToInt32(option7.Text);

                version.major = Convert.ToInt32(softwaremajor.Text);
                version.minor = Convert.ToInt32(softwareminor.Text);
                version.patch = Convert.ToInt32(softwarepatch.Text);

                // The timestamp box holds year, month, day, hour and minute as one digit string of
                // 4+2+2+2+2 = 12 characters, at offsets 0, 4, 6, 8 and 10; text shorter than 12
                // characters makes Substring throw ArgumentOutOfRangeException.
                version.timestamp_year = Convert.ToInt32(softwaretimestamp.Text.Substring(0,4));
                version.timestamp_month = Convert.ToInt32(softwaretimestamp.Text.Substring(4, 2));
                version.timestamp_day = Convert.ToInt32(softwaretimestamp.Text.Substring(6, 2));
                version.timestamp_hour = Convert.ToInt32(softwaretimestamp.Text.Substring(8, 2));
                version.timestamp_minute = Convert.ToInt32(softwaretimestamp.Text.Substring(10, 2));

                return version;
            }
            set
            {
                deviceid.Text = value.device.ToString();
                hardwaremajor.Text = value.hardware_major.ToString();
                hardwareminor.Text = value.hardware_minor.ToString();
                bootloadermajor.Text = value.bootloader_major.ToString();
                bootloaderminor.Text = value.bootloader_minor.ToString();
                serialnummer.Text = value.serialnumber.ToString("X8");

                option1.Text = value.options[0].ToString();
                option2.Text = value.options[1].ToString();
                option3.Text = value.options[2].ToString();
                option4.Text = value.options[3].ToString();
                option5.Text = value.options[4].ToString();
                option6.Text = value.options[5].ToString();
                option7.Text = value.options[6].ToString();

                softwaremajor.Text = value.major.ToString();
                softwareminor.Text = value.minor.ToString();
                softwarepatch.Text = value.patch.ToString();

                // The year is padded to 4 digits and the other parts to 2 so the getter's fixed
                // offsets line up; month 3, for example, becomes "03".
                softwaretimestamp.Text = value.timestamp_year.ToString("D4") + value.timestamp_month.ToString("D2") + value.timestamp_day.ToString("D2") + value.timestamp_hour.ToString("D2") + value.timestamp_minute.ToString("D2");
            }
           
        }
    }
}
