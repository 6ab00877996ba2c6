using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using R3X_1_0_0.util;
using STHControls.component;

namespace R3X_1_0_0.pages
{
    /// <summary>
    /// Picks a configuration file to import: one of the device's saved configurations (its serial number's folder in the
    /// configuration database, autobackups included, newest first) with a preview of its name, picture and comment,
    /// or any file through the browse button. The sister of ConfigDatabaseExportWindow.
    /// </summary>
    public partial class ConfigDatabaseImportWindow : ExtendedWindow
    {
        private readonly String fileDescription;
        private readonly String fileFilter;
        private readonly List<ConfigurationDatabase.Config> configs;

        private string filename = "";

        public ConfigDatabaseImportWindow(String title, String fileDescription, String fileFilter)
        {
            InitializeComponent();
            Title = title;
            this.fileDescription = fileDescription;
            this.fileFilter = fileFilter;

            configs = ConfigurationDatabase.getDeviceConfigList(true, fileFilter);
            foreach (ConfigurationDatabase.Config config in configs)
            {
                DateTime date;
                bool dated = DateTime.TryParseExact(config.date, "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                configList.Items.Add((dated ? date.ToString("g") : config.date) + "   " + config.name);
            }
        }

        /// <summary>Shows the window; the chosen file, "" on cancel.</summary>
        public String getFileName()
        {
            ShowDialog();
            return filename;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string file = configs[configList.SelectedIndex].filename;
            ConfigHelper.AdditionalInfo info = ConfigHelper.loadAdditionalInfo(file, DeviceInterface.DeviceManager.getData()["locale"]);
            picture.Source = info.picture;
            infoName.Text = info.name;
            infoDescription.Text = info.description;
            comment.Text = ConfigHelper.loadCommentFromFile(file);
            btnOk.IsEnabled = true;
        }

        private void BtnFile_Clicked(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = Title;
            openFileDialog.InitialDirectory = ConfigurationDatabase.getDeviceDatabaseDirectory();
            openFileDialog.Filter = fileDescription + " (" + fileFilter + ")|" + fileFilter;

            if (openFileDialog.ShowDialog(this) == true)
            {
                filename = openFileDialog.FileName;
                Close();
            }
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            if (configList.SelectedIndex >= 0)
            {
                filename = configs[configList.SelectedIndex].filename;
                Close();
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
