using System;
using System.IO;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the player as its users do, commands in and printed lines out.</summary>
    public sealed class PlayerRun
    {
        public readonly string Data;
        public string Output = "";

        public PlayerRun(string data = null)
        {
            Data = data ?? Path.Combine(Path.GetTempPath(), "vrtest-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>Launches the app, behind the store check when entitled, and runs the commands.</summary>
        public string Launch(string commands, bool entitled = true, bool offline = false, string deeplink = null, bool gaze = false)
        {
            var output = new StringWriter();
            Engine.Out = output;
            Player.Host.Launch(Data, offline, deeplink, gaze);
            if (entitled) Oculus.Platform.StoreStandIn.GrantForTest();
            Player.Host.RunCommands(new StringReader(commands.Replace(';', '\n')));
            Engine.Out = Console.Out;
            Output = output.ToString();
            return Output;
        }

        /// <summary>Commands on the run already launched; returns what they printed.</summary>
        public string Then(string commands)
        {
            var output = new StringWriter();
            Engine.Out = output;
            Player.Host.RunCommands(new StringReader(commands.Replace(';', '\n')));
            Engine.Out = Console.Out;
            Output += output.ToString();
            return output.ToString();
        }

        public static string Tree(string path = null) { return Player.Host.Tree(path); }
    }
}
