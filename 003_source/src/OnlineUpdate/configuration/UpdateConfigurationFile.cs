using System;
using System.Collections.Generic;
using System.IO;

namespace OnlineUpdate.configuration
{
    // app_dir/OnlineUpdate.ini:
    //   [general]        displayname=<name shown by the updater>
    //   [server]         url=<base URL ending in '/'>, group=, password=   (the first server, empty Name)
    //   [server.<Name>]  url=, group=, password=                           (further servers, in file order)
    // Without the file, or without [server], the first server is ApplicationDefaults.UPDATE_URL.
    public class UpdateConfigurationFile : IUpdateConfiguration
    {
        public UpdateConfigurationFile(string appDir)
        {
            IniFile ini = new IniFile();
            string filename = Path.Combine(appDir, ApplicationDefaults.ONLINEUPDATE_INIFILE);
            if (File.Exists(filename))
                ini.load(filename);

            IniFile.Section general = ini.getSection("general");
            this.DisplayName = (general != null) ? general.getString("displayname", "Device Manager") : "Device Manager";

            this.UpdateServerList = new List<UpdateServer>();
            this.UpdateServerList.Add(createServer("", ini.getSection("server")));
            foreach (IniFile.Section section in ini.Sections)
            {
                if (section.Name.StartsWith("server.", StringComparison.OrdinalIgnoreCase))
                    this.UpdateServerList.Add(createServer(section.Name.Substring("server.".Length), section));
            }
        }

        private static UpdateServer createServer(string name, IniFile.Section section)
        {
            section = section ?? new IniFile.Section("server");
            UpdateServer server = new UpdateServer();
            server.Name = name;
            server.URL = section.getString("url", ApplicationDefaults.UPDATE_URL);
            server.Group = section.getString("group", "");
            server.Password = section.getString("password", "");
            return server;
        }

        public string DisplayName { get; private set; }

        public List<UpdateServer> UpdateServerList { get; private set; }
    }
}
