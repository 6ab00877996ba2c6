/*
 * A clickable list row that shows one firmware's version, date and changelog, with WPF mouse
 * handlers driving its highlight and selected look. Clicking the row sets Selected, which shows
 * the install button and narrows the changelog, and then raises SelectionChanged. The install
 * button raises Clicked. This control never sets Selected back to false itself, so any deselection
 * has to come through the Selected setter.
 */
using R3X_Dispatcher.communication;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using R3X_Dispatcher.communication.messages;

namespace R3X_Dispatcher.pages
{
    public partial class FirmwareItem : UserControl
    {
        private bool selected = false;
        public event EventHandler Clicked;
        public event EventHandler SelectionChanged;

        /// <summary>
        /// The alpha values are 0, 40 and 100 out of 255: a fully transparent idle look, a faint
        /// fill, and a more opaque border for hover and selection.
        /// </summary>
        private SolidColorBrush transparentBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
        private SolidColorBrush highlightedBrush = new SolidColorBrush(Color.FromArgb(40, 176, 212, 243));
        private SolidColorBrush borderBrush = new SolidColorBrush(Color.FromArgb(100, 160, 180, 227));

        public FirmwareItem()
        {
            InitializeComponent();
            // Merges DeviceDispatcher.LanguageDict into this control's resources after
            // InitializeComponent has loaded the XAML.
            Resources.MergedDictionaries.Add(DeviceDispatcher.LanguageDict);
        }

        public string Version
        {
            get
            {
                return version.Content.ToString();
            }
            set
            {
                version.Content = value;
            }
        }

        public string Date
        {
            get
            {
                return date.Content.ToString();
            }
            set
            {
                string dt = value;
                // Keeps only the text before the first comma, so "x, y" shows as "x". A comma at
                // index 0 is left in place, because the check needs IndexOf to be above 0.
                if(dt.IndexOf(',') > 0)
                {
                    dt = dt.Substring(0, dt.IndexOf(','));
                }
                date.Content = dt;
            }
        }

        public string Changelog
        {
            get
            {
                return changelog.Content.ToString();
            }
            set
            {
                changelog.Content = value;
            }
        }

        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                // The setter restyles the row at once, so setting Selected from outside also
                // updates the background, border, install button and changelog span.
                content.Background = (value ? highlightedBrush : transparentBrush);
                border.BorderBrush = (value ? borderBrush : transparentBrush);
                install.Visibility = (value ? Visibility.Visible : Visibility.Collapsed); 
                // The changelog spans two columns when the row is unselected and one column while
                // the install button is visible.
                Grid.SetColumnSpan(changelog, (value ? 1 : 2));
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            content.Background = highlightedBrush;
            border.BorderBrush = borderBrush;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // On leave the selected look is restored rather than cleared, so a selected row stays
            // highlighted after the pointer moves away.
            content.Background = (Selected ? highlightedBrush : transparentBrush);
            border.BorderBrush = (Selected ? borderBrush : transparentBrush);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Selected = true;
            content.Background = highlightedBrush;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnInstallClicked(object sender, RoutedEventArgs e)
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
