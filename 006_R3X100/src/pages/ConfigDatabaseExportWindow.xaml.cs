/*
 * Shows a modal dialog that asks for an export file name and a comment, then hands both back to
 * the caller. getFileName opens the dialog and blocks until it closes. OK, the file picker and
 * Cancel each close it, but only the first two set the filename and comment fields, so after
 * Cancel both getters return empty strings. The OK button is enabled only while the typed name is
 * non-empty and holds no character that is invalid in a file name.
 */
using System;
using System.Windows;

using STHControls.component;

namespace R3X_1_0_0.pages
{
    /// <summary>
    /// Interaction logic for ConfigDatabaseExportWindow.xaml
    /// </summary>
    public partial class ConfigDatabaseExportWindow : ExtendedWindow
    {
        private String saveDescription;
        private String fileDescription;
        private String fileFilter;

        private string filename = "";
        private string comment = "";

        public ConfigDatabaseExportWindow(String saveDescription, String fileDescription, String fileFilter, String comment)
        {
            this.InitializeComponent();
            this.saveDescription = saveDescription;
            this.fileDescription = fileDescription;
            this.fileFilter = fileFilter;

            // An empty comment argument falls back to the stored comment template, so a new export
            // starts from it.
            if (comment!="")
            {
                this.commentInput.Text = comment;
            }
            else
            {
                this.commentInput.Text = util.ConfigHelper.loadCommentTemplate();
            }

            this.Title = saveDescription;

            this.filenameInput.PreviewTextInput += OnPreviewTextInput;
            this.filenameInput.TextChanged += OnTextChanged;
            // Starts disabled because the name box is empty; OnTextChanged enables it once a valid
            // name is present.
            this.btnOk.IsEnabled = false;

            this.Loaded += OnLoaded;
        }

        private void OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Re-checks the whole text, since OnPreviewTextInput only filters typed input and text
            // can arrive by other means, such as pasting.
            this.btnOk.IsEnabled = this.filenameInput.Text.Length > 0 && this.filenameInput.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0;
        }

        private void OnPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (e.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                e.Handled = true;
            }
        }

        public String getFileName()
        {
            // Blocks until a button handler closes the window; the field then holds what that
            // handler set, or the initial empty string.
            this.ShowDialog();
            return filename;
        }

        public String getComment()
        {
            // Only meaningful after getFileName has returned.
            return comment;
        }

        private void OnLoaded(object sender, EventArgs eventArgs)
        {
            if (this.Owner != null)
            {
                var dpi = STHControls.util.UITool.getDisplayScaling(this.Owner);
                var referencePos = this.Owner.PointToScreen(new Point(0, 0));

                // PointToScreen gives device pixels, while Left, Top and ActualWidth are in
                // device-independent units, hence the division by the display scaling. Example:
                // owner at screen X 300 with scaling 1.5, owner width 800, dialog width 400 gives
                // Left = 200 + 400 - 200 = 400.
                this.Left = (referencePos.X / dpi.X) + (this.Owner.ActualWidth / 2) - (this.ActualWidth / 2);
                this.Top = (referencePos.Y / dpi.Y) + (this.Owner.ActualHeight / 2) - (this.ActualHeight / 2);
                this.Top = this.Top + 50; // move a bit down

            }

            this.filenameInput.Focus();
        }

        private void BtnFile_Clicked(object sender, EventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Title = this.saveDescription;
            saveFileDialog.InitialDirectory = DeviceInterface.UserDataPath;
            // Builds the filter in the "description (pattern)|pattern" form that the file dialog
            // expects.
            saveFileDialog.Filter = this.fileDescription + " (" + this.fileFilter + ")|" + this.fileFilter;

            if (saveFileDialog.ShowDialog() == true)
            {
                this.Close();
                // These assignments still reach getFileName, because its ShowDialog returns only
                // after this handler has finished.
                filename = saveFileDialog.FileName;
                comment = this.commentInput.Text;
            }
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            // Leading asterisks are trimmed from the filter to get the extension, so name "backup"
            // with filter "*.xml" gives "backup.xml", which is passed to
            // getDeviceDatabaseFilename, whose result becomes the file name.
            filename = util.ConfigurationDatabase.getDeviceDatabaseFilename(this.filenameInput.Text + this.fileFilter.TrimStart('*'), false);
            comment = this.commentInput.Text;
            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
