/*
 * Reads and deletes plain-text news files kept in the application directory, and stores in the
 * current user's registry the timestamp up to which news was read. Each language has one
 * unsuffixed file plus one file for each further configured update server, named after that
 * server. Loading merges these files into one list sorted newest first. A file is a series of
 * header lines that start with "_ENTRY_:" and carry a 12-character numeric timestamp and a title,
 * each followed by body lines. The same header format gives a file's first timestamp, which
 * callers compare with server state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using OnlineUpdate.configuration;
using OnlineUpdate.util;
using OnlineUpdate.tool;
using System.Linq;

namespace OnlineUpdate
{

    /// <summary>
    /// One parsed news item: Date is the numeric value of the 12 header characters after the
    /// marker, Title is the rest of the header line, and Text holds the body lines that follow,
    /// each ending in a newline.
    /// </summary>
    public class NewsEntry
    {
        public long Date { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
    }

    public class NewsManager
    {
        /// <summary>
        /// Language suffixes that deleteAllNews and the news download loop go through.
        /// </summary>
        public static String[] LANGUAGES = { ApplicationDefaults.LOCALE_DEUTSCH, ApplicationDefaults.LOCALE_ENGLISH };

        private RegistryKey regkey;
        private string appDir;

        /// <summary>
        /// CreateSubKey opens the key under HKEY_CURRENT_USER or creates it, so the read mark can
        /// be written even when the key did not exist yet.
        /// </summary>
        public NewsManager(string appDir, string regpath)
        {
            this.appDir = appDir;
            this.regkey = Registry.CurrentUser.CreateSubKey(regpath);
        }
       
        /// <summary>
        /// Reads the unsuffixed file for the language, then one file per server from the second
        /// list entry on. Missing files add nothing, so the result can be empty.
        /// </summary>
        public List<NewsEntry> loadNews(string lang)
        {
            UpdateConfigurationFile uc = new UpdateConfigurationFile(appDir);

            List<NewsEntry> list = new List<NewsEntry>();

            String filename = Path.Combine(appDir, "News." + lang + ".txt");
            list = loadNewsFromFile(filename);

            // server specific news
            for(int i = 1; i < uc.UpdateServerList.Count; i++)
            {
                filename = Path.Combine(appDir, "News."+uc.UpdateServerList[i].Name+"." + lang + ".txt");
                list.AddRange(loadNewsFromFile(filename));
            }
            
            // Sorting by Date descending interleaves items from all merged files, with the newest
            // first.
            list = list.OrderByDescending(o => o.Date).ToList();
            return list;
        }

        /// <summary>
        /// Deletes the unsuffixed file and the server-specific files for every language in
        /// LANGUAGES, skipping the first server entry as loadNews does.
        /// </summary>
        public void deleteAllNews()
        {
            UpdateConfigurationFile uc = new UpdateConfigurationFile(appDir);
            foreach (String lang in LANGUAGES)
            {
                FileUtil.deleteFile(Path.Combine(appDir, "News." + lang + ".txt"), 5);
                // server specific news
                for (int i = 1; i < uc.UpdateServerList.Count; i++)
                {
                    FileUtil.deleteFile(Path.Combine(appDir, "News." + uc.UpdateServerList[i].Name + "." + lang + ".txt"), 5);
                }
            }
        }

        /// <summary>
        /// Returns the largest first-header timestamp among the "deutsch" files only. It returns -1
        /// when none of them exists or has a header.
        /// </summary>
        public long getLatestInstalled()
        {
            UpdateConfigurationFile uc = new UpdateConfigurationFile(appDir);

            long time = -1;

            time = getTimestampFromNewsFile(Path.Combine(appDir, "News.deutsch.txt"));
         
    
            // server specific news
            for (int i = 1; i < uc.UpdateServerList.Count; i++)
            {
                long utime = getTimestampFromNewsFile(Path.Combine(appDir, "News."+uc.UpdateServerList[i].Name+".deutsch.txt"));
                if (utime > time)
                    time = utime;
            }

            return time;
        }

        public long getLastRead()
        {
            // The value is stored as a string. A missing value reads as "0".
            return Convert.ToInt64(regkey.GetValue("NewsLastRead","0").ToString());
        }
       
        public void setLastRead(long time)
        {
            regkey.SetValue("NewsLastRead", time.ToString());
        }

        /// <summary>
        /// Returns the timestamp of the first header line, not the largest one in the file. A
        /// missing file, or one without headers, yields -1.
        /// </summary>
        public static long getTimestampFromNewsFile(String filename)
        {
            long time = -1;
            if (File.Exists(filename))
            {
                using FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs, System.Text.Encoding.UTF8);

                String line = "";
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.StartsWith("_ENTRY_:"))
                    {
                        // The timestamp is the 12 characters right after the 8-character marker. A
                        // header therefore needs at least 20 characters, and those 12 must parse
                        // as a 64-bit integer.
                        time = Convert.ToInt64(line.Substring("_ENTRY_:".Length, 12));
                        break;
                    }
                }

                fs.Close();
                sr.Close();
            }
            return time;

        }

        /// <summary>
        /// Scans line by line. Each header closes the previous entry and starts a new one, body
        /// lines append to the current entry, and lines before the first header are dropped. The
        /// last open entry is added after the loop.
        /// </summary>
        public static List<NewsEntry> loadNewsFromFile(String filename)
        {
            List<NewsEntry> news = new List<NewsEntry>();
            if (File.Exists(filename))
            {
                using FileStream fs = new FileStream(filename,FileMode.Open,FileAccess.Read);
                StreamReader sr = new StreamReader(fs,System.Text.Encoding.UTF8);

                NewsEntry currentEntry = null;
                String line = "";
                while((line = sr.ReadLine()) != null ){
                    if (line.StartsWith("_ENTRY_:"))
                    {
                        if (currentEntry != null)
                        {
                            news.Add(currentEntry);
                        }
                        currentEntry = new NewsEntry();
                        // The title starts one character past the timestamp, skipping a separator:
                        // 8 + 12 + 1 = index 21. Math.Min makes a header of 20 or 21 characters
                        // give an empty title instead of an out-of-range start index.
                        currentEntry.Title = line.Substring(Math.Min(line.Length, "_ENTRY_:".Length + 12 + 1));
                        currentEntry.Date = Convert.ToInt64(line.Substring("_ENTRY_:".Length, 12));
                        currentEntry.Text = "";
                    }
                    else
                    {
                        if (currentEntry != null)
                        {
                            currentEntry.Text += line + "\n";
                        }
                    }
                }
                if (currentEntry != null)
                {
                    news.Add(currentEntry);
                }
                sr.Close();
                fs.Close();
            }
            return news;
        }

       

    }
}
