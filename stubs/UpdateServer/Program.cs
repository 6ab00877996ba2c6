// Console entry of the update server stand-in: UpdateServer <folder> [port]
using System;

namespace UpdateServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: UpdateServer <folder> [port]");
                return 1;
            }
            using (Server server = new Server(args[0], (args.Length > 1) ? int.Parse(args[1]) : 0))
            {
                Console.WriteLine("Serving " + server.Folder + " at " + server.URL + " (url= in OnlineUpdate.ini); Enter stops.");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
