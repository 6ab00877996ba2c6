/*
 * Carries progress data for update-manager events: which step is running, with steps running from
 * the server check through definitions, download, install and news to finished, plus counters, a
 * timestamp and a package name. Setters are internal, so only this assembly fills them.
 */
using System;

namespace OnlineUpdate
{
    public class UpdateManagerEventArgs : EventArgs
    {
        public enum Action
        {
            CHECK_SERVER_STATE = 0,
            UPDATE_PACKAGEDEFINITION = 1,
            DOWNLOAD_UPDATE = 2,
            INSTALL_UPDATE = 3,
            DOWNLOAD_NEWS = 4,
            FINISHED = 5
        }

        public Action CurrentAction { get; internal set; }
        public int UpdateCount { get; internal set; }
        public int UpdateNumber { get; internal set; }
        public long UpdateTimestamp { get; internal set; }
        public string PackageName { get; internal set; }


        public UpdateManagerEventArgs()
        {
        }
    }
}
