using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using OnlineUpdate;

namespace DeviceManager.news
{
    /// <summary>
    /// The news of the online update (newest first), marked as read when shown; the close button raises Finished.
    /// </summary>
    public partial class NewsPage : UserControl
    {
        public event EventHandler Finished;

        public NewsPage(ResourceDictionary dict, string locale)
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(dict);

            NewsManager newsManager = new NewsManager(ApplicationData.ApplicationPath, ApplicationData.RegistryPath);
            List<NewsEntry> news = newsManager.loadNews(locale);
            newsList.ItemsSource = news;
            emptyText.Visibility = (news.Count == 0) ? Visibility.Visible : Visibility.Collapsed;
            newsManager.setLastRead(newsManager.getLatestInstalled());
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            ((Grid)Parent).Children.Remove(this);
            Finished?.Invoke(this, EventArgs.Empty);
        }
    }
}
