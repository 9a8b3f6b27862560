// Stand-in for the collaboration server, which cannot be had here: a console program that serves
// the shared projects of a folder to the program's collaboration client on this machine.
using System;

namespace CollaborationServer
{
    static class Program
    {
        /// <summary>
        /// CollaborationServer.exe [projects folder] [port] [most users per project]
        /// </summary>
        static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : "projects";
            int port = args.Length > 1 ? int.Parse(args[1]) : 8085;
            int maxUsers = args.Length > 2 ? int.Parse(args[2]) : 5;
            var host = new SignalRHost("http://127.0.0.1:" + port + "/", new MppHub(folder, maxUsers));
            Console.WriteLine("Collaboration server stand-in on http://127.0.0.1:" + port + "/ serving " + folder);
            host.Run();
        }
    }
}
