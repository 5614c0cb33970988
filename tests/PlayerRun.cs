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
        public const string Accept = "click PrivacyPolicySceneController/PrivacyPolicyMain/AcceptButton";
        /// <summary>A first launch: the notice accepted, then home.</summary>
        public const string ToHome = "wait 3;" + Accept + ";wait 5";
        public const string Music = "Story Panel Parent/StoryPanel(Clone)#1/Panel/";
        public const string Harbour = "Story Panel Parent/StoryPanel(Clone)#2/Panel/";
        public const string Forest = "Story Panel Parent/StoryPanel(Clone)#4/Panel/";
        public const string City = "Story Panel Parent/StoryPanel(Clone)#6/Panel/";

        public readonly string Data;
        StringWriter log = new StringWriter();

        /// <summary>All that the current launch has printed.</summary>
        public string Output { get { return log.ToString(); } }

        public PlayerRun(string data = null)
        {
            Data = data ?? Path.Combine(Path.GetTempPath(), "vrtest-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>Launches the app, behind the store check when entitled, and runs the commands.</summary>
        public string Launch(string commands, bool entitled = true, bool offline = false, string deeplink = null, bool gaze = false)
        {
            Engine.Out = log = new StringWriter();
            Player.Host.Launch(Data, offline, deeplink, gaze);
            if (entitled) Oculus.Platform.StoreStandIn.GrantForTest();
            return Then(commands);
        }

        /// <summary>Commands on the run already launched; returns what was printed since the last call.</summary>
        public string Then(string commands)
        {
            int from = log.GetStringBuilder().Length;
            Player.Host.RunCommands(new StringReader(commands.Replace(';', '\n')));
            return log.ToString().Substring(from);
        }

        public static HomeSceneController Home { get { return UnityEngine.Object.FindObjectOfType<HomeSceneController>(); } }
    }
}
