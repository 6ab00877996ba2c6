// Stand-in for the vendor's control library (STHControlsR3X_1_0_0), which is not in the repository: the bar above a
// device's pages: a row of page tiles (one selected), a centre button and a right button.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace STHControls.component
{
    public class ToolbarButtonPressedEventArgs : EventArgs
    {
    }

    public class ToolbarTilePressedEventArgs : EventArgs
    {
        public ToolbarTilePressedEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    /// <summary>A page tile: its icon above its text.</summary>
    public class ToolbarTileItem : Button
    {
        private readonly Image image = new Image { Width = 32, Height = 32 };
        private readonly TextBlock text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };

        public string Id { get; set; }

        public ImageSource Icon
        {
            get { return image.Source; }
            set { image.Source = value; }
        }

        public string Text
        {
            get { return text.Text; }
            set { text.Text = value; }
        }

        internal bool Selected
        {
            set
            {
                if (value)
                    Background = SystemColors.HighlightBrush;
                else
                    ClearValue(BackgroundProperty);
            }
        }

        public ToolbarTileItem()
        {
            MinWidth = 64;
            Margin = new Thickness(2);
            Padding = new Thickness(4);
            Content = new StackPanel { Children = { image, text } };
        }
    }

    /// <summary>The centre or right button of the toolbar.</summary>
    public class ToolbarButtonItem : Button
    {
        public ImageSource Icon
        {
            get { return (Content as Image)?.Source; }
            set { Content = new Image { Source = value, Width = 32, Height = 32 }; }
        }

        public ToolbarButtonItem()
        {
            MinWidth = 44;
            MinHeight = 44;
            Margin = new Thickness(2);
        }
    }

    public class Toolbar : UserControl
    {
        private readonly WrapPanel tilePanel = new WrapPanel();
        private readonly ContentControl centerButton = new ContentControl();
        private readonly ContentControl rightButton = new ContentControl();
        private string selectedTileId;

        /// <summary>The page tiles and the separators between them (other elements).</summary>
        public ObservableCollection<FrameworkElement> Tiles { get; } = new ObservableCollection<FrameworkElement>();

        public event EventHandler<ToolbarButtonPressedEventArgs> CenterButtonPressed;
        public event EventHandler<ToolbarButtonPressedEventArgs> RightButtonPressed;
        public event EventHandler<ToolbarTilePressedEventArgs> TileRightClick;

        /// <summary>A tile was selected, by a click or through SelectedTileId (ToolbarPageHandler shows its page).</summary>
        internal event EventHandler<ToolbarTilePressedEventArgs> TileSelected;

        public Toolbar()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(centerButton, 1);
            Grid.SetColumn(rightButton, 2);
            grid.Children.Add(tilePanel);
            grid.Children.Add(centerButton);
            grid.Children.Add(rightButton);
            Content = grid;
            Tiles.CollectionChanged += OnTilesChanged;
        }

        public ToolbarButtonItem CenterButton
        {
            get { return (ToolbarButtonItem)centerButton.Content; }
            set
            {
                centerButton.Content = value;
                value.Click += (sender, e) => CenterButtonPressed?.Invoke(this, new ToolbarButtonPressedEventArgs());
            }
        }

        public ToolbarButtonItem RightButton
        {
            get { return (ToolbarButtonItem)rightButton.Content; }
            set
            {
                rightButton.Content = value;
                value.Click += (sender, e) => RightButtonPressed?.Invoke(this, new ToolbarButtonPressedEventArgs());
            }
        }

        /// <summary>Selects the tile of this id and raises its selection (also when it was selected already).</summary>
        public string SelectedTileId
        {
            get { return selectedTileId; }
            set
            {
                selectedTileId = value;
                foreach (ToolbarTileItem tile in Tiles.OfType<ToolbarTileItem>())
                    tile.Selected = tile.Id == value;
                TileSelected?.Invoke(this, new ToolbarTilePressedEventArgs(value));
            }
        }

        public void setTileIcon(string id, ImageSource icon)
        {
            foreach (ToolbarTileItem tile in Tiles.OfType<ToolbarTileItem>().Where(t => t.Id == id))
                tile.Icon = icon;
        }

        /// <summary>A separator between tiles, with an optional text.</summary>
        internal static FrameworkElement separator(string text)
        {
            return new Border
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Margin = new Thickness(4, 6, 4, 6),
                Child = text == null ? null : new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) }
            };
        }

        private void OnTilesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            tilePanel.Children.Clear();
            foreach (FrameworkElement element in Tiles)
                tilePanel.Children.Add(element);
            foreach (ToolbarTileItem tile in (e.NewItems ?? new FrameworkElement[0]).OfType<ToolbarTileItem>())
            {
                tile.Click += (s, args) => SelectedTileId = tile.Id;
                tile.MouseRightButtonUp += (s, args) => TileRightClick?.Invoke(this, new ToolbarTilePressedEventArgs(tile.Id));
            }
        }
    }
}
