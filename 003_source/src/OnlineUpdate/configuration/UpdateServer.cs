namespace OnlineUpdate.configuration
{
    public class UpdateServer
    {
        // empty for the first server; else the suffix of its files (Packages.<Name>.ini, News.<Name>.<lang>.txt)
        public string Name { get; set; }
        // base URL ending in '/', the script names are appended
        public string URL { get; set; }
        public string Group { get; set; }
        public string Password { get; set; }
    }
}
