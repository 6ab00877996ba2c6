// Stand-in for the vendor's control library (STHControlsR3X_1_0_0), which is not in the repository: the content of a
// popup whose items are buttons; a click on one closes the popup and raises Clicked with the item as sender.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace STHControls.component
{
    public class PopupMenu : UserControl
    {
        public class MainMenuEventArgs : EventArgs
        {
        }

        private Popup popup;

        public event EventHandler<MainMenuEventArgs> Clicked;

        public PopupMenu()
        {
            AddHandler(ButtonBase.ClickEvent, (RoutedEventHandler)OnItemClick);
        }

        /// <summary>The popup that holds this menu: it closes when an item is chosen or the pointer clicks elsewhere.</summary>
        public void setPopup(Popup popup)
        {
            this.popup = popup;
            popup.StaysOpen = false;
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            if (popup != null)
                popup.IsOpen = false;
            Clicked?.Invoke(e.Source, new MainMenuEventArgs());
        }
    }
}
