// Stand-in for the vendor's control library (STHControlsR3X_1_0_0), which is not in the repository: pages shown
// through a Toolbar, one tile each; selecting a tile raises PageChange with its page.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace STHControls.component.helper
{
    public interface IToolbarPage
    {
        string PageId { get; }

        string PageName { get; }

        ImageSource PageIcon { get; }

        UserControl Page { get; }

        UserControl PageSidebar { get; }
    }

    public class ToolbarPageChangeEventArgs : EventArgs
    {
        public ToolbarPageChangeEventArgs(IToolbarPage page)
        {
            Page = page;
        }

        public IToolbarPage Page { get; private set; }
    }

    public class ToolbarPageHandler
    {
        private readonly Toolbar toolbar;
        private readonly Dictionary<string, IToolbarPage> pages = new Dictionary<string, IToolbarPage>();

        public event EventHandler<ToolbarPageChangeEventArgs> PageChange;

        public ToolbarPageHandler(Toolbar toolbar)
        {
            this.toolbar = toolbar;
            toolbar.TileSelected += OnTileSelected;
        }

        /// <summary>Adds a tile for the page (its id, name and icon).</summary>
        public void addPage(IToolbarPage page)
        {
            pages[page.PageId] = page;
            toolbar.Tiles.Add(new ToolbarTileItem { Id = page.PageId, Text = page.PageName, Icon = page.PageIcon });
        }

        public void addSeparator(string text)
        {
            toolbar.Tiles.Add(Toolbar.separator(text));
        }

        private void OnTileSelected(object sender, ToolbarTilePressedEventArgs e)
        {
            IToolbarPage page;
            if (e.Id != null && pages.TryGetValue(e.Id, out page))
                PageChange?.Invoke(this, new ToolbarPageChangeEventArgs(page));
        }
    }
}
