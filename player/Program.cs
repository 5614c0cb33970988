// The start: dotnet run --project player -- [--data DIR] [--offline] [--deeplink ID] [--gaze]
using System;
using System.IO;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = null, deeplink = null;
            bool offline = false, gaze = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": data = args[++i]; break;
                    case "--offline": offline = true; break;
                    case "--deeplink": deeplink = args[++i]; break;
                    case "--gaze": gaze = true; break;
                    default:
                        Console.Error.WriteLine("usage: Player [--data DIR] [--offline] [--deeplink ID] [--gaze]");
                        return 2;
                }
            }
            // Without --data every run is a first launch in a new folder.
            data = data ?? Path.Combine(Path.GetTempPath(), "vrplayer-" + Guid.NewGuid().ToString("N"));
            Host.Launch(data, offline, deeplink, gaze);
            Host.RunCommands(Console.In);
            return 0;
        }
    }
}
