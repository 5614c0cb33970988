/*
 * Walks the start-up scenes by reading the printed scene lines: a refused store check, the
 * first-launch privacy notice, later launches that go straight home, and an offline start
 * recovered with Retry.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static Tests.PlayerRun;

namespace Tests
{
    /// <summary>The start-up flow through the player's scenes.</summary>
    public class StartupTests
    {
        [Fact]
        public void LaunchIsRefusedByTheStoreAndBackOnTheErrorSceneQuits()
        {
            // Without entitlement the error scene loads, and pressing back there quits. The
            // following wait is never echoed, so the quit ends the command list.
            string output = new PlayerRun().Launch("wait 5;back;wait 2", entitled: false);

            Assert.Contains("Entitlement Failed", output);
            Assert.Contains("scene: OculusEntitlementError loaded", output);
            Assert.Contains("application quit", output);
            Assert.DoesNotContain("> wait 2", output);
            Assert.DoesNotContain("HomeScene", output);
        }

        [Fact]
        public void FirstLaunchShowsTheNoticeAndAcceptingLeadsHome()
        {
            var run = new PlayerRun();
            string output = run.Launch("wait 3");
            Assert.Contains("scene: PrivacyPolicyScene loaded additively", output);
            // The notice loads on top of the start-up scene, whose spinner stays hidden while the
            // notice shows.
            Assert.False(Object.FindObjectOfType<StartupSceneController>().spinner.gameObject.activeSelf);

            output = run.Then(Accept + ";wait 5");
            // Accepting stores PP_ACCEPTED as 1, unloads the notice and loads home from the
            // published channel. Home then has one story panel per live collection, each already
            // textured.
            Assert.Equal(1, PlayerPrefs.GetInt("PP_ACCEPTED"));
            Assert.Contains("scene: PrivacyPolicyScene unloaded", output);
            Assert.Contains("scene: HomeScene loaded", output);
            Assert.Contains("channels/published/.json -> ", run.Output);
            Assert.NotNull(DownloadManager.instance);
            Assert.Equal(FirebaseManager.instance.contentList.live_collections.Count, Home.storyPanels.Count);
            Assert.All(Home.storyPanels, p => Assert.NotNull(p.GetComponentInChildren<MeshRenderer>().material.mainTexture));
        }

        [Fact]
        public void LaterLaunchGoesHomeAndThePrivacyLinkOpensTheShortNotice()
        {
            var run = new PlayerRun();
            run.Launch(ToHome);
            // A second Launch on the same run keeps its data, so the accepted notice is skipped.
            // The privacy link then loads the notice as its own scene, showing only the short
            // version.
            string output = run.Launch("wait 4;click PrivacyPolicyLink;wait 2");

            Assert.DoesNotContain("PrivacyPolicyScene loaded additively", output);
            Assert.Contains("scene: PrivacyPolicyScene loaded", output);
            var notice = Object.FindObjectOfType<PrivacyPolicySceneController>();
            Assert.True(notice.privacyPolicyMini.activeSelf);
            Assert.False(notice.privacyPolicyMain.activeSelf);

            // Both back and the short notice's Okay button return home.
            Assert.Contains("scene: HomeScene loaded", run.Then("back;wait 2"));
            run.Then("click PrivacyPolicyLink;wait 2");
            Assert.Contains("scene: HomeScene loaded", run.Then("click PrivacyPolicySceneController/PrivacyPolicyMini/OkayButton;wait 2"));
        }

        [Fact]
        public void OfflineStartShowsNoInternetAndRetryRestartsThroughStartup()
        {
            var run = new PlayerRun();
            run.Launch("wait 3;" + Accept + ";wait 3", offline: true);
            Assert.True(Home.noInternetMessage.activeSelf);
            Assert.Empty(Home.storyPanels);

            // Restoring Wi-Fi and pressing Retry logs an event and passes through the start-up
            // scene before home, which then shows all eight panels.
            string output = run.Then("network wifi;click RetryButton/bg;wait 6");
            Assert.Contains("analytics: RetryConnectionClicked", output);
            Assert.True(output.IndexOf("scene: StartupScene loaded") < output.IndexOf("scene: HomeScene loaded"));
            Assert.False(Home.noInternetMessage.activeSelf);
            Assert.Equal(8, Home.storyPanels.Count);
        }
    }
}
