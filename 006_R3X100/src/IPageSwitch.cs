using System;
using System.Windows.Controls;

namespace R3X_1_0_0
{
    /// <summary>The page switching of the device window (R3XFrame): the debug pages show their service pages through it.</summary>
    public interface IPageSwitch
    {
        /// <summary>Shows the page in the content area and raises PageChanged.</summary>
        void switchTo(UserControl page);

        /// <summary>The page shown now (null: none).</summary>
        UserControl getContent();

        event EventHandler<PageSwitchEventArgs> PageChanged;
    }

    public class PageSwitchEventArgs : EventArgs
    {
        public UserControl page;
    }
}
