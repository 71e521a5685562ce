// The game server's stand-in run on its own, so that several examples (players) share it: prints its address and serves until stopped.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main()
        {
            using (var server = new LocalGameServer())
            {
                Console.WriteLine(server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
