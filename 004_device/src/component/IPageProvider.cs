using System.Windows.Controls;

namespace Plugin.component
{
    /// <summary>A page of a device window with the sidebar shown beside it (null: none).</summary>
    public interface IPageProvider
    {
        UserControl getSidebar();

        UserControl getPage();
    }
}
