// Stand-in for the game server: the command line that starts it.
using System;
using System.Threading;
using Domain;

namespace Mivorio.Server
{
    public static class Program
    {
        // From the repository root: dotnet run --project stubs/GameServer -- [--port 0]
        // [--data Mivorio/Resources/GameData] [--gm-level None]
        public static int Main(string[] args)
        {
            var settings = new GameServerSettings { GameDataPath = "Mivorio/Resources/GameData" };
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": settings.Port = int.Parse(args[i + 1]); break;
                    case "--data": settings.GameDataPath = args[i + 1]; break;
                    case "--gm-level": settings.DefaultGmLevel = (GmLevel)Enum.Parse(typeof(GmLevel), args[i + 1]); break;
                    default: Console.Error.WriteLine("unknown setting " + args[i]); return 1;
                }
            }

            using (var server = new GameServer(settings))
            {
                server.Start();
                Console.WriteLine("Listening on 127.0.0.1:" + server.Port);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
