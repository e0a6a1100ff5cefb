// Stand-in for the game's cloud server: starts GameServer on loopback and keeps it running until Ctrl+C.
using System;
using System.Threading;

namespace StubServer
{
    public static class Program
    {
        /// <summary>
        /// Usage: Server [port]; the port defaults to 8090.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            GameServer server = GameServer.Start(port);
            Console.WriteLine("Game server stand-in listening on " + server.Url + " (Ctrl+C stops it)");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            server.Stop();
        }
    }
}
