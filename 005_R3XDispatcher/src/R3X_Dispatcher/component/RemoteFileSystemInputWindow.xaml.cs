/*
 * Shows a message with an optional text field and reports whether OK was pressed and what was
 * typed. A null initial value hides the field and shortens the window. On activation the window
 * centres over its owner, 150 units below the owner's top, and focuses the field. OK stores the
 * trimmed text and sets Confirmed before closing, while Cancel leaves Confirmed false.
 */
using STHControls.component;
using STHControls.util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace R3X_Dispatcher.component
{
    public partial class RemoteFileSystemInputWindow : ExtendedWindow
    {
        public bool Confirmed { get; private set; }
        public string Value { get; private set; }

        public RemoteFileSystemInputWindow(string title,string message, string value)
        {
            InitializeComponent();
            Title = title;
            messageText.Text = message;
            if (value == null)
            {
                inputBox.Visibility = Visibility.Collapsed;
                Height = 170;
            }
            else
            {
                inputBox.Text = value;
            }
        }

        private void OnActivated(object sender, EventArgs e)
        {
            if (Owner != null)
            {
                var winDpi = UITool.getDisplayScaling(Owner);
                var winPos = Owner.PointToScreen(new Point(0,0));
                // The owner's screen position is divided by its display scaling to match the units
                // of Left; for example, X 300 at scaling 1.5 gives 200.
                Left = (winPos.X  / winDpi.X) + (Owner.ActualWidth  / 2.0) - ( ActualWidth /2.0);
                Top = (winPos.Y  / winDpi.Y) + 150;
            }

            inputBox.SelectAll();
            inputBox.Focus();
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            this.Confirmed = true;
            this.Value = inputBox.Text.Trim();
            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {

            this.Close();
        }


       
    }
}
