/*
 * Drives the client update cycle against the configured update servers over HTTP. update runs its
 * phases in a fixed order. It first resets the state if the local configuration file changed, then
 * asks every server for its state, then refreshes package definitions and asks again. Next it
 * downloads and installs the missing files of each selected package in timestamp order, and
 * finally it fetches news. Each request carries client details from getHTTPInfoAttributes plus the
 * server's group and password when set, and responses are parsed as INI text. Progress goes out
 * through UpdateStateChanged, using one event args object for the whole run, and through forwarded
 * transfer events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using OnlineUpdate.configuration;
using OnlineUpdate.util;
using OnlineUpdate.tool;

namespace OnlineUpdate
{

    public class UpdateManager
    {
        public const int RETRY_COUNT = 3;

        private string appDir;
        private string locale;

        /// <summary>
        /// Shared source of selection and installed timestamps; update reloads it after definition
        /// files change.
        /// </summary>
        private PackageManager packageManager;

        // used datas
        private string osProductName;
        /// <summary>
        /// Both values are sent as client_type and username with every request, and stay empty when
        /// the registry read fails.
        /// </summary>
        private string userName;

        public UpdateManager(string appDir, string locale)
        {
            this.appDir = appDir;
            this.locale = locale;

            this.UpdateConfiguration = new UpdateConfigurationFile(appDir);
            this.packageManager = new PackageManager(appDir, locale);



            // if OS Information can not read fallback string
            this.osProductName = "";
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                this.osProductName = (string)key.GetValue("ProductName", "");
            }
            catch { /* Ignore wrong registry entries or no read permission */ }

            // if username can not read fallback string
            this.userName = "";
            // A missing key makes OpenSubKey return null, and the resulting exception is swallowed
            // here, leaving the user name empty.
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ApplicationDefaults.REGISTRY_PATH);
                this.userName = (string)key.GetValue("Username", "");
            }
            catch { }

            // No cancel is pending, no run is active and news downloads are on. ClientOS is sent
            // as client_os and can be changed before a run.
            this.CancelUpdate = false;
            this.UpdateRunning = false;
            this.NewsEnabled = true;

            this.ClientOS = "Windows";
        }

        public string DisplayName
        {
            get
            {
                return this.UpdateConfiguration.DisplayName;
            }
        }

        /// <summary>
        /// Queries every server with action "check", even after one has already reported something.
        /// It also returns true when the configuration file differs from the recorded hash.
        /// </summary>
        public Boolean checkUpdatesAvailable()
        {
            Boolean result = false;

            if (checkIniFileChanged())
            {
                result = true;
            }

            foreach (UpdateServer server in this.UpdateConfiguration.UpdateServerList)
            {
                UpdateCheckResult tmp = this.checkUpdateAvailableOnServer(server, false);
                if (tmp.NewInstallerNeeded || tmp.NewsUpdate || tmp.PackageDefinitionUpdate || tmp.PackageUpdate)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one server's result from its state.php response. A higher updater version sets
        /// NewInstallerNeeded, a news timestamp newer than the local file sets NewsUpdate, and a
        /// differing definition hash sets PackageDefinitionUpdate. Package timestamps are compared
        /// only when the definitions match, so PackageUpdate stays false while a definition update
        /// is pending.
        /// </summary>
        private UpdateCheckResult checkUpdateAvailableOnServer(UpdateServer server, Boolean update)
        {

            UpdateCheckResult res = new UpdateCheckResult();
            res.NewInstallerNeeded = false;
            res.PackageDefinitionUpdate = false;
            res.NewsUpdate = false;

            // update url parameter string
            NameValueCollection parameters = this.getHTTPInfoAttributes(this.ClientOS);
            // update passes true, so its requests say "update"; checkUpdatesAvailable sends
            // "check".
            parameters["action"] = (update ? "update" : "check");

            if (!String.IsNullOrEmpty(server.Group))
            {
                parameters["group"] = server.Group;
            }

            if (!String.IsNullOrEmpty(server.Password))
            {
                parameters["password"] = server.Password;
            }
            HTTP http = new HTTP();
            http.TransferProgressChanged += new EventHandler<HTTPEventArgs>(OnTransferProgressChanged);

            // perform state fetch
            String istr = http.downloadString(server.URL + "state.php", parameters);

            // create server state from result string
            IniFile serverState = new IniFile();
            serverState.loadFromString(istr);

            IniFile.Section section = serverState.getSection("updateserver");

            // The server reports its updater version in the "updateserver" section; a missing
            // value reads as 0 and never exceeds the local version.
            if (Convert.ToInt32(section.getNumber("version", 0)) > ApplicationDefaults.UPDATER_VERSION)
                res.NewInstallerNeeded = true;


            // An empty or null server name maps to the unsuffixed local files, and a named server
            // to files with ".name" inserted, as in the NewsManager file names.
            String ext = "";
            if (server.Name != null && server.Name != "")
                ext = "." + server.Name;
            // evaluate news and package state values
            long ltime = NewsManager.getTimestampFromNewsFile(Path.Combine(appDir, "News" + ext + ".deutsch.txt"));
            if (Convert.ToInt64(section.getString("news", "-1")) > ltime)
                res.NewsUpdate = true;

            // check for package definition changes
            string md = OnlineUpdate.util.FileUtil.fileToMD5(Path.Combine(appDir, "Packages" + ext + ".ini"));
            if (section.getString("packages", "") != md)
            {
                res.PackageDefinitionUpdate = true;
            }
            else
            {
                // evaluate timestamps
                // get package list
                Dictionary<String, long> tmppackages = this.getPackageListFromServer(server);

                Dictionary<String, long> packageStamps = this.packageManager.getInstalledPackageTimestamps();
                List<String> ownpackages = this.packageManager.getSelectedPackages();

                // A selected package that the server lists is out of date when it has no recorded
                // timestamp or the server's latest timestamp is larger. The first such package
                // ends the scan. Packages the user has not selected are ignored.
                foreach (KeyValuePair<string, long> tmppackage in tmppackages)
                {
                    if (ownpackages.Contains(tmppackage.Key))
                    {
                        if (packageStamps.ContainsKey(tmppackage.Key))
                        {
                            if (tmppackage.Value > packageStamps[tmppackage.Key])
                            {
                                res.PackageUpdate = true;
                                break;
                            }
                            // else continue
                        }
                        else
                        {
                            res.PackageUpdate = true;
                            break;
                        }

                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Calls list.php without a package parameter and reads the "packages" section, where each
        /// key is a package name and each value is the timestamp of its latest file.
        /// </summary>
        private Dictionary<string, long> getPackageListFromServer(UpdateServer server)
        {
            Dictionary<string, long> res = new Dictionary<string, long>();

            // update url parameter string
            NameValueCollection parameters = this.getHTTPInfoAttributes(this.ClientOS);
            if (!String.IsNullOrEmpty(server.Group))
            {
                parameters["group"] = server.Group;
            }

            if (!String.IsNullOrEmpty(server.Password))
            {
                parameters["password"] = server.Password;
            }
            HTTP http = new HTTP();
            http.TransferProgressChanged += new EventHandler<HTTPEventArgs>(OnTransferProgressChanged);

            // perform package list fetch
            String istr = http.downloadString(server.URL + "list.php", parameters);

            // create package list from result string
            IniFile serverPackageList = new IniFile();
            serverPackageList.loadFromString(istr);

            IniFile.Section section = serverPackageList.getSection("packages");

            foreach (String packagename in section.Values.Keys)
            {
                res.Add(packagename, Convert.ToInt64(section.getString(packagename, "")));
            }

            return res;
        }



        /// <summary>
        /// Starts OnlineUpdater.exe from the application directory with the given arguments and
        /// does not wait for it. When the directory is not writable, the "runas" verb requests
        /// elevation; Verb only takes effect because UseShellExecute is true.
        /// </summary>
        public void startUpdater(string arguments)
        {
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.UseShellExecute = true;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.FileName = Path.Combine(appDir, "OnlineUpdater.exe");
            proc.StartInfo.Arguments = arguments;
            if (!OnlineUpdate.util.FileUtil.hasWritePermission(appDir))
                proc.StartInfo.Verb = "runas";
            proc.StartInfo.WorkingDirectory = appDir;
            proc.Start();
        }



        /// <summary>
        /// Compares a long form of the configuration file's MD5 with the value stored under that
        /// file name in the installed-timestamp map. Without a stored value the baseline is 0, so
        /// any non-zero hash counts as changed.
        /// </summary>
        public Boolean checkIniFileChanged()
        {
            long installed = OnlineUpdate.util.FileUtil.fileToMD5Long(Path.Combine(appDir, ApplicationDefaults.ONLINEUPDATE_INIFILE));

            long installedPackageIni = 0;
            Dictionary<String, long> packageStamps = packageManager.getInstalledPackageTimestamps();
            if (packageStamps.ContainsKey(ApplicationDefaults.ONLINEUPDATE_INIFILE))
            {
                installedPackageIni = packageStamps[ApplicationDefaults.ONLINEUPDATE_INIFILE];
            }

            return (installed != installedPackageIni);
        }

        /// <summary>
        /// Returns the highest-ranked outcome. NEW_INSTALLER_NEEDED and CANCELED end the run early.
        /// Otherwise PACKAGES_UPDATED outranks PACKAGE_DEFINITION_UPDATED, which outranks
        /// NEWS_UPDATED, which outranks NO_UPDATES. UpdateRunning is reset on every exit after it
        /// is set, including exceptions, which are rethrown.
        /// </summary>
        public UpdateResult update()
        {

            // init result value
            UpdateResult res = UpdateResult.NO_UPDATES;

            try
            {

                if (checkIniFileChanged())
                {
                    // prepare new ini file state 
                    // so all packages will be redownloaded to ensure complete replacement
                    Dictionary<String, long> packageStamps = new Dictionary<string, long>();
                    // A map holding only the configuration hash erases every package timestamp, so
                    // each selected package counts as not installed and all its files are fetched
                    // again. Storing the hash also keeps this branch from running on the next
                    // call.
                    packageStamps[ApplicationDefaults.ONLINEUPDATE_INIFILE] = OnlineUpdate.util.FileUtil.fileToMD5Long(Path.Combine(appDir, ApplicationDefaults.ONLINEUPDATE_INIFILE));
                    packageManager.setInstalledPackageTimestamps(packageStamps);

                    // delete old news
                    NewsManager nm = new NewsManager(appDir, "");
                    nm.deleteAllNews();

                }



                // init update event
                UpdateManagerEventArgs eventArgs = new UpdateManagerEventArgs();

                // #########
                // PING SERVER
                // #########

                Dictionary<UpdateServer, UpdateCheckResult> serverresults = new Dictionary<UpdateServer, UpdateCheckResult>();

                // Clearing CancelUpdate here discards a cancel requested before the run. The
                // reload picks up definition and selection changes made since construction.
                CancelUpdate = false;
                UpdateRunning = true;
                this.packageManager.reload();
                eventArgs.CurrentAction = UpdateManagerEventArgs.Action.CHECK_SERVER_STATE;
                fireUpdateStateChanged(eventArgs);
                // The loop stops at the first server that needs a newer updater, leaving later
                // servers unchecked. Results are kept per server for the later phases.
                foreach (UpdateServer server in this.UpdateConfiguration.UpdateServerList)
                {
                    UpdateCheckResult sres = checkUpdateAvailableOnServer(server, true);
                    serverresults.Add(server, sres);
                    if (sres.NewInstallerNeeded)
                    {
                        this.UpdateRunning = false;
                        return UpdateResult.NEW_INSTALLER_NEEDED;
                    }
                }




                // #########
                // CHECK STOP 
                // #########
                if (CancelUpdate)
                {
                    this.UpdateRunning = false;
                    return UpdateResult.CANCELED;
                }

                // #########
                // PACKAGE DEFINITION
                // #########
                Boolean packageDefinitionUpdated = false;
                foreach (KeyValuePair<UpdateServer, UpdateCheckResult> server in serverresults)
                {
                    if (server.Value.PackageDefinitionUpdate)
                    {
                        eventArgs.CurrentAction = UpdateManagerEventArgs.Action.UPDATE_PACKAGEDEFINITION;
                        fireUpdateStateChanged(eventArgs);
                        // Each flagged server's definition file is overwritten from package.php.
                        // After the reload, the servers are asked again so package comparisons use
                        // the new definitions.
                        this.updatePackageDefinition(server.Key);
                        packageDefinitionUpdated = true;
                    }
                }
                if (packageDefinitionUpdated)
                {
                    // reload packages
                    this.packageManager.reload();

                    // retest package availabiltiy
                    serverresults.Clear();
                    // The second round replaces all earlier results, and the package and news
                    // phases use these new results.
                    foreach (UpdateServer server in this.UpdateConfiguration.UpdateServerList)
                    {
                        UpdateCheckResult sres = checkUpdateAvailableOnServer(server, true);
                        serverresults.Add(server, sres);
                    }
                    // set to informative result code
                    res = UpdateResult.PACKAGE_DEFINITION_UPDATED;
                }



                // #########
                // CHECK STOP 
                // #########
                if (CancelUpdate)
                {
                    this.UpdateRunning = false;
                    return UpdateResult.CANCELED;
                }


                // #########
                // PACKAGE UPDATE ROUTINE
                // #########
                // gather update files from server
                Dictionary<String, List<PackageUpdate>> updates = new Dictionary<string, List<PackageUpdate>>();
                foreach (KeyValuePair<UpdateServer, UpdateCheckResult> entry in serverresults)
                {
                    if (entry.Value.PackageUpdate)
                    {
                        // find new packages
                        Dictionary<String, long> serverpackages = this.getPackageListFromServer(entry.Key);
                        Dictionary<String, long> modifiedpackages = this.packageManager.getInstalledPackageTimestamps();
                        List<String> ownpackages = this.packageManager.getSelectedPackages();

                        foreach (KeyValuePair<string, long> serverpackage in serverpackages)
                        {
                            if (ownpackages.Contains(serverpackage.Key))
                            {
                                Boolean serverhasupdate = false;
                                // -1 stands for nothing installed, so the filter below keeps every
                                // file the server lists for a new package.
                                long packageTimestamp = -1;
                                if (modifiedpackages.ContainsKey(serverpackage.Key))
                                {
                                    packageTimestamp = modifiedpackages[serverpackage.Key];
                                    if (serverpackage.Value > packageTimestamp)
                                    {
                                        serverhasupdate = true;
                                    }
                                }
                                else
                                {
                                    serverhasupdate = true;
                                }

                                if (serverhasupdate)
                                {
                                    // Only files newer than the installed timestamp are queued.
                                    // With installed 5 and server files 3, 5, 9 and 12, files 9
                                    // and 12 are queued.
                                    List<Int64> serverupdates = this.getPackageContentFromServer(entry.Key, serverpackage.Key).FindAll(
                                        delegate(Int64 e)
                                        {
                                            return e > packageTimestamp;
                                        });
                                    if (!updates.ContainsKey(serverpackage.Key))
                                        updates.Add(serverpackage.Key, new List<PackageUpdate>());

                                    foreach (long l in serverupdates)
                                    {
                                        PackageUpdate pt = new PackageUpdate();
                                        pt.Server = entry.Key;
                                        pt.Timestamp = l;
                                        updates[serverpackage.Key].Add(pt);
                                    }


                                    // The result is set as soon as a package needs updating,
                                    // before any download happens.
                                    res = UpdateResult.PACKAGES_UPDATED;
                                }

                            }

                        }

                    }

                }

                // install updates
                if (updates.Count > 0)
                {
                    // DeviceManager must not be running during installation. If killRunning
                    // returns false, the run ends with an exception, which the catch below
                    // rethrows after clearing UpdateRunning.
                    if (!ProcessCheck.killRunning("DeviceManager", 15000))
                    {
                        throw new Exception("DeviceManager is running and cannot be stopped");
                    }

                    // notify update counter
                    foreach (KeyValuePair<string, List<PackageUpdate>> package in updates)
                    {
                        // The total is set once before installing, so listeners can show progress
                        // as UpdateNumber rises with each file.
                        eventArgs.UpdateCount += package.Value.Count;
                    }

                    // Packages go in name order, and each package's files in ascending timestamp
                    // order. Incremental files are thus applied oldest first, and the stored
                    // timestamp only moves forward. A cancel is honoured after each file, leaving
                    // earlier installs recorded.
                    foreach (String key in updates.Keys.OrderBy(o => o))
                    {
                        foreach (PackageUpdate update in updates[key].OrderBy(o => o.Timestamp).ToList())
                        {
                            this.downloadAndInstallPackage(update.Server, key, update.Timestamp, eventArgs);

                            if (CancelUpdate)
                            {
                                this.UpdateRunning = false;
                                return UpdateResult.CANCELED;
                            }
                        }
                    }
                }


                // #########
                // CHECK STOP 
                // #########
                if (CancelUpdate)
                {
                    this.UpdateRunning = false;
                    return UpdateResult.CANCELED;
                }

                // #########
                // NEWS ROUTINE
                // #########

                // retrieve news files
                foreach (KeyValuePair<UpdateServer, UpdateCheckResult> entry in serverresults)
                {
                    // With NewsEnabled false, news is never fetched. Otherwise every language is
                    // downloaded for each flagged server. NEWS_UPDATED is used only when no
                    // higher-ranked result was set.
                    if (NewsEnabled)
                    {
                        if (entry.Value.NewsUpdate)
                        {
                            eventArgs.CurrentAction = UpdateManagerEventArgs.Action.DOWNLOAD_NEWS;
                            fireUpdateStateChanged(eventArgs);
                            foreach (string lang in NewsManager.LANGUAGES)
                                this.updateNews(entry.Key, lang);

                            if (res == UpdateResult.NO_UPDATES)
                            {
                                res = UpdateResult.NEWS_UPDATED;
                            }
                        }
                    }

                }

                // update finished state notification
                eventArgs.CurrentAction = UpdateManagerEventArgs.Action.FINISHED;
                fireUpdateStateChanged(eventArgs);

            }

            catch (Exception e)
            {
                // Clearing the flag before rethrowing stops transfer events from applying
                // CancelUpdate to a run that has ended.
                this.UpdateRunning = false;
                throw e;
            }

            this.UpdateRunning = false;
            return res;

        }

        /// <summary>
        /// Downloads the server's definitions from package.php and writes them to Packages.ini or
        /// Packages.name.ini. This is the same file whose MD5 the state check compares.
        /// </summary>
        private void updatePackageDefinition(UpdateServer server)
        {
            String ext = "";
            if (server.Name != null && server.Name != "")
                ext = "." + server.Name;
            // update url parameter string
            NameValueCollection parameters = this.getHTTPInfoAttributes(this.ClientOS);
            if (!String.IsNullOrEmpty(server.Group))
            {
                parameters["group"] = server.Group;
            }

            if (!String.IsNullOrEmpty(server.Password))
            {
                parameters["password"] = server.Password;
            }
            HTTP http = new HTTP();
            http.TransferProgressChanged += new EventHandler<HTTPEventArgs>(OnTransferProgressChanged);
            String istr = http.downloadString(server.URL + "package.php", parameters);

            File.WriteAllText(Path.Combine(appDir, "Packages" + ext + ".ini"), istr);
        }

        /// <summary>
        /// Calls list.php with a package parameter. The response section named after the package
        /// lists file timestamps in "files", separated by commas, so "3,9,12" becomes [3, 9, 12].
        /// </summary>
        private List<Int64> getPackageContentFromServer(UpdateServer server, String package)
        {

            List<Int64> res = new List<Int64>();

            // update url parameter string
            NameValueCollection parameters = this.getHTTPInfoAttributes(this.ClientOS);
            if (!String.IsNullOrEmpty(server.Group))
            {
                parameters["group"] = server.Group;
            }

            if (!String.IsNullOrEmpty(server.Password))
            {
                parameters["password"] = server.Password;
            }
            parameters["package"] = package;
            HTTP http = new HTTP();
            http.TransferProgressChanged += new EventHandler<HTTPEventArgs>(OnTransferProgressChanged);

            // perform package content fetch
            String istr = http.downloadString(server.URL + "list.php", parameters);

            // create package file list from result string
            IniFile serverPackageList = new IniFile();
            serverPackageList.loadFromString(istr);

            IniFile.Section section = serverPackageList.getSection(package);

            String[] numbers = section.getString("files", "").Split(',');

            foreach (String number in numbers)
            {
                res.Add(Convert.ToInt64(number));
            }



            return res;
        }

        /// <summary>
        /// Downloads one language's news from news.php and overwrites News.lang.txt or
        /// News.name.lang.txt with it.
        /// </summary>
        private void updateNews(UpdateServer server, String lang)
        {
            String ext = "";
            if (server.Name != null && server.Name != "")
                ext = "." + server.Name;

            // update url parameter string
            NameValueCollection parameters = this.getHTTPInfoAttributes(this.ClientOS);
            parameters["lang"] = lang;
            if (!String.IsNullOrEmpty(server.Group))
            {
                parameters["group"] = server.Group;
            }

            if (!String.IsNullOrEmpty(server.Password))
            {
                parameters["password"] = server.Password;
            }
            HTTP http = new HTTP();
            http.TransferProgressChanged += new EventHandler<HTTPEventArgs>(OnTransferProgressChanged);
            String istr = http.downloadString(server.URL + "news.php", parameters);

            // save news
            File.WriteAllText(Path.Combine(appDir, "News" + ext + "." + lang + ".txt"), istr);

        }


        /// <summary>
        /// Fetches one file through download.php, installs it, then records its timestamp and logs
        /// it. Because the timestamp is saved after each file, a later run skips files already
        /// installed.
        /// </summary>
        private void downloadAndInstallPackage(UpdateServer server, string package, long timestamp, UpdateManagerEventArgs eventArgs)
        {
            // update url parameter string
            NameValueCollection parameters = this.getHTTPInfoAttributes(this.ClientOS);
            if (!String.IsNullOrEmpty(server.Group))
            {
                parameters["group"] = server.Group;
            }

            if (!String.IsNullOrEmpty(server.Password))
            {
                parameters["password"] = server.Password;
            }

            // select package to download
            parameters["file"] = package + "/" + package + "_" + timestamp.ToString() + ".zip";

            // notify update
            eventArgs.CurrentAction = UpdateManagerEventArgs.Action.DOWNLOAD_UPDATE;
            // The same event object is used for the whole run, so UpdateNumber counts files across
            // all packages. PackageName uses the definition's display name when one is known.
            eventArgs.UpdateNumber++;
            if (this.packageManager.PackagesByPackageName.ContainsKey(package))
            {
                eventArgs.PackageName = this.packageManager.PackagesByPackageName[package].Name;
            }
            else
            {
                eventArgs.PackageName = package;
            }
            eventArgs.UpdateTimestamp = timestamp;

            this.fireUpdateStateChanged(eventArgs);

            // download package
            HTTP http = new HTTP();
            http.TransferProgressChanged += new EventHandler<HTTPEventArgs>(OnTransferProgressChanged);
            byte[] content = http.downloadData(server.URL + "download.php", parameters);

            // notify update
            eventArgs.CurrentAction = UpdateManagerEventArgs.Action.INSTALL_UPDATE;
            this.fireUpdateStateChanged(eventArgs);

            // update module files
            ZipInstaller.install(content, appDir);


            // update state file
            Dictionary<String, long> packageStamps = this.packageManager.getInstalledPackageTimestamps();
            // The stamps are read fresh and written back whole, so other packages' entries and the
            // configuration hash are kept.
            packageStamps[package] = timestamp;
            packageManager.setInstalledPackageTimestamps(packageStamps);

            // write update log
            using StreamWriter log = File.AppendText(Path.Combine(appDir, ApplicationDefaults.PACKAGE_LOGFILE));
            log.WriteLine("+" + package + "_" + timestamp.ToString());
            log.Flush();
            log.Close();
        }


        private void fireUpdateStateChanged(UpdateManagerEventArgs args)
        {
            if (UpdateStateChanged != null)
            {
                UpdateStateChanged(this, args);
            }
        }

        /// <summary>
        /// Forwards every transfer event. While a run is active and a cancel is pending, it sets
        /// Cancel on the event args so the current transfer is asked to stop. Outside a run,
        /// CancelUpdate has no effect here.
        /// </summary>
        private void OnTransferProgressChanged(object sender, HTTPEventArgs e)
        {
            if (TransferProgressChanged != null)
            {
                TransferProgressChanged(sender, e);
            }

            if (UpdateRunning)
            {
                if (CancelUpdate)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// A new collection on each call keeps parameters one request adds, such as action, group,
        /// password or file, out of later requests.
        /// </summary>
        private NameValueCollection getHTTPInfoAttributes(String os)
        {
            return new NameValueCollection() {
				{ "client_os",   os }, 
				{ "client_type", this.osProductName },
				{ "client_name", Environment.MachineName },
				{ "username", this.userName }
			};
        }

        /// <summary>
        /// Can be set while a run is active. It is checked between phases, after each installed
        /// file and on every transfer event.
        /// </summary>
        public bool CancelUpdate { get; set; }

        public bool UpdateRunning { get; internal set; }

        public event EventHandler<UpdateManagerEventArgs> UpdateStateChanged;

        public event EventHandler<HTTPEventArgs> TransferProgressChanged;

        public string ClientOS { get; set; }

        public Boolean NewsEnabled { get; set; }

        public IUpdateConfiguration UpdateConfiguration { get; set; }

        /// <summary>
        /// Per-server outcome of one state request; every flag starts false.
        /// </summary>
        private class UpdateCheckResult
        {
            public Boolean NewInstallerNeeded { get; internal set; }
            public Boolean PackageDefinitionUpdate { get; internal set; }
            public Boolean PackageUpdate { get; internal set; }
            public Boolean NewsUpdate { get; internal set; }
        }

        /// <summary>
        /// One queued package file, with the server that provides it and its timestamp.
        /// </summary>
        private class PackageUpdate
        {
            public UpdateServer Server { get; set; }
            public long Timestamp { get; set; }
        }
    }


}
