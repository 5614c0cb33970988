/*
 * Drives the home screen through PlayerRun commands and checks carousel scrolling and fading, tab
 * switches during a build, the layout helpers, settings kept across a relaunch, the hidden channel
 * switch and the shortcuts. The helpers find panels by their order field, turn that into a
 * clickable path and read the scroll as the yaw of the shared parent.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static Tests.PlayerRun;

namespace Tests
{
    /// <summary>The home screen's carousel, settings and keyboard shortcuts.</summary>
    public class HomeTests
    {

        /// <summary>
        /// Scrolling turns the shared parent, so its y angle is the carousel position.
        /// </summary>
        static float Yaw { get { return GameObject.Find("Story Panel Parent").transform.eulerAngles.y; } }
        /// <summary>
        /// Matches the order field on the controller under each root, not the list position; First
        /// throws if no panel has that order.
        /// </summary>
        static StoryPanelController Panel(int order) { return Home.storyPanels.Select(p => p.GetComponentInChildren<StoryPanelController>()).First(s => s.order == order); }
        /// <summary>
        /// The #n segment is one more than the root's index in storyPanels, so index 0 gives #1, as
        /// in PlayerRun's Music path.
        /// </summary>
        static string PathOf(int order) { return "Story Panel Parent/StoryPanel(Clone)#" + (Home.storyPanels.IndexOf(Panel(order).transform.parent.gameObject) + 1) + "/Panel"; }
        /// <summary>
        /// The tests expect 1 for a panel in view, 0 for one out of view, and values in between
        /// while it fades.
        /// </summary>
        static float Fade(int order) { return Panel(order).GetComponent<MeshRenderer>().material.GetFloat("_FullFade"); }
        /// <summary>
        /// Signed shortest difference, from -180 up to 180: for 350 and 10, (340 + 540) % 360 =
        /// 160, and minus 180 gives -20. The +540 keeps the dividend positive for angles from 0 to
        /// 360, since the result of % takes the dividend's sign.
        /// </summary>
        static float Delta(float a, float b) { return (a - b + 540) % 360 - 180; }

        [Fact]
        public void SwipesScrollTheCarouselAndStopAtBothEnds()
        {
            var run = new PlayerRun();
            run.Launch(ToHome);
            float start = Yaw, step = Helpers.angleBetweenPanels;
            Assert.Equal(step * 1.5f, start, 2);   // 8 panels: half of the three beyond five

            // At 0.6 s the scroll is still running, so orders 0 and 1 are only partly faded.
            run.Then("swipe left;wait 0.6");
            for (int order = 0; order < 2; order++) Assert.InRange(Fade(order), 0.01f, 0.99f);   // leaving: fading out
            for (int order = 2; order < 6; order++) Assert.Equal(1f, Fade(order));              // staying in view
            run.Then("wait 1.4");
            Assert.Equal(-3 * step, Delta(Yaw, start), 2);   // min(5, 8 - 2 - 3) panels
            for (int order = 0; order < 8; order++) Assert.Equal(order < 2 ? 0f : 1f, Fade(order));
            // A further left swipe stops at the end; right swipes return to the start and stop
            // there.
            run.Then("swipe left;wait 2");
            Assert.Equal(-3 * step, Delta(Yaw, start), 2);
            run.Then("swipe right;wait 2");
            Assert.Equal(0, Delta(Yaw, start), 2);
            run.Then("swipe right;wait 2");
            Assert.Equal(0, Delta(Yaw, start), 2);
        }

        [Fact]
        public void TabsSwitchedMidBuildKeepTheirOwnPanelsAndSwipesScrollOnlyAFullCarousel()
        {
            var run = new PlayerRun();
            // Seeds a content folder for an IMAGE item in the run's data directory, with a
            // content.json and an empty sentinel file, before launch. The left tab is later
            // expected to show just this item.
            string folder = System.IO.Path.Combine(run.Data, "content", "img-forest-fungi");
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "content.json"), "{\"id\":\"img-forest-fungi\",\"type\":\"IMAGE\",\"display_format\":\"linear\"}");
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "sentinel"), "");
            string output = run.Launch(ToHome + ";swipe left;wait 2;click TabContainer/center;wait 1;swipe right;wait 2");   // the pivot left by the carousel
            // Returning to the center tab 0.05 s into the left tab's build is expected to leave
            // storyPanels holding only the seeded item's panel.
            output += run.Then("click TabContainer/left;wait 0.05;click TabContainer/center;wait 2");
            Assert.Equal("img-forest-fungi", Home.storyPanels.Single().GetComponent<ContentPanelTag>().id);
            // The reverse interruption is expected to end with the eight story panels at the
            // fanned height, not the row heights that arrangePanels uses.
            output += run.Then("click TabContainer/left;wait 2;click TabContainer/center;wait 0.02;click TabContainer/left;wait 3");
            Assert.Equal(8, Home.storyPanels.Count(p => p.GetComponentInChildren<StoryPanelController>() != null));
            Assert.All(Home.storyPanels, p => Assert.Equal(-0.15f, p.transform.localPosition.y, 2));   // fanned, not in rows
            // Key D loads the dev channel, whose two panels are too few to scroll, so the swipe
            // leaves the yaw at 0.
            output += run.Then("key D;wait 4;swipe left;wait 2");
            Assert.Equal(0, Yaw, 2);   // two panels: nothing to scroll
            Assert.DoesNotMatch("Exception|command failed", output);
        }

        [Fact]
        public void LookingAtAnEdgePanelScrollsAndOnlyNearPanelsTakeInput()
        {
            var run = new PlayerRun();
            run.Launch(ToHome);
            float start = Yaw;
            Assert.False(Panel(6).exploreArea.gameObject.activeSelf);
            Assert.Equal(0f, Fade(6));

            // Entering the explore area of the rightmost visible panel scrolls three steps, as a
            // left swipe does. After that, only orders 2 to 7 take input and are unfaded.
            run.Then("enter " + PathOf(5) + "/Explore;wait 2");
            Assert.Equal(-3 * Helpers.angleBetweenPanels, Delta(Yaw, start), 2);
            for (int order = 0; order < 8; order++)
            {
                bool near = order >= 2;
                Assert.Equal(near, Panel(order).exploreArea.gameObject.activeSelf);
                Assert.Equal(near, Panel(order).quickLaunchArea.gameObject.activeSelf);
                Assert.Equal(near ? 1f : 0f, Fade(order));
            }
        }

        [Fact]
        public void AClickDuringASwipeIsIgnored()
        {
            var run = new PlayerRun();
            run.Launch(ToHome);
            // With no wait after the swipe, the click lands mid-scroll and must not open the
            // story; once the scroll has settled, the same click does.
            string output = run.Then("swipe left;click " + PathOf(3) + "/Explore;wait 3");
            Assert.DoesNotContain("StoryScene", output);
            Assert.Contains("scene: StoryScene loaded", run.Then("click " + PathOf(3) + "/Explore;wait 2"));
        }

        static List<GameObject> StoryPanels(params int[] orders)
        {
            return orders.Select(o =>
            {
                var root = new GameObject("StoryPanel");
                var child = new GameObject("Panel");
                child.transform.SetParent(root.transform, false);
                child.AddComponent<StoryPanelController>().order = o;
                return root;
            }).ToList();
        }

        [Fact]
        public void StoryPanelsAreFannedByOrderAroundTheCentre()
        {
            // Order k of four sits at (k - 1.5) steps, so the list 2, 0, 3, 1 gives 0.5, -1.5, 1.5
            // and -0.5 steps, with each child 4.5 units out along z. With three panels it is (k -
            // 1) steps.
            var panels = StoryPanels(2, 0, 3, 1);
            Helpers.arrangeStoryPanels(panels);
            float a = Helpers.angleBetweenPanels;
            Assert.Equal(11.2f, a, 1);
            Assert.Equal(new[] { 0.5f * a, -1.5f * a, 1.5f * a, -0.5f * a }, panels.Select(p => Delta(p.transform.localEulerAngles.y, 0)), new FloatComparer());
            Assert.All(panels, p => Assert.Equal(4.5f, p.transform.GetChild(0).localPosition.z, 3));

            panels = StoryPanels(0, 2, 1);
            Helpers.arrangeStoryPanels(panels);
            Assert.Equal(new[] { -a, a, 0 }, panels.Select(p => Delta(p.transform.localEulerAngles.y, 0)), new FloatComparer());
        }

        [Fact]
        public void MoreThanThreePanelsSplitIntoTwoRowsWithTheOddOneOnTop()
        {
            // Five panels are expected to split into three at y 0.25 over two at y -0.45, at scale
            // 1. Three panels stay in one row at y -0.1, scaled to 1.1.
            var panels = Enumerable.Range(0, 5).Select(i => new GameObject("P" + i)).ToList();
            foreach (var p in panels) p.AddComponent<ContentPanelController>();
            Helpers.arrangePanels(panels);
            Assert.Equal(new[] { 0.25f, 0.25f, 0.25f, -0.45f, -0.45f }, panels.Select(p => p.transform.localPosition.y), new FloatComparer());
            Assert.All(panels, p => Assert.Equal(1f, p.transform.localScale.x));

            panels = panels.Take(3).ToList();
            Helpers.arrangePanels(panels);
            Assert.All(panels, p => Assert.Equal(-0.1f, p.transform.localPosition.y, 3));
            Assert.All(panels, p => Assert.Equal(1.1f, p.transform.localScale.x, 3));
        }

        /// <summary>
        /// Values are equal within 0.01. The constant hash keeps near-equal values from hashing
        /// apart, which leaves each comparison to Equals.
        /// </summary>
        class FloatComparer : IEqualityComparer<float>
        {
            public bool Equals(float x, float y) { return System.Math.Abs(x - y) < 0.01f; }
            public int GetHashCode(float f) { return 0; }
        }

        [Fact]
        public void SettingsShowTheVersionAndKeepTheWifiChoiceAcrossARestart()
        {
            var run = new PlayerRun();
            run.Launch(ToHome + ";click TabContainer/right;wait 1");
            var settings = Object.FindObjectOfType<SettingsController>();
            Assert.True(settings.GetActive());
            Assert.Equal(1f, settings.transform.localScale.x, 2);
            Assert.Equal("v" + Application.version, GameObject.Find("Version").GetComponent<TMPro.TMP_Text>().text);

            string output = run.Then("click TabContainer/center;wait 1;click DownloadOnlyOnWifiCanvas/Checkbox;wait 1");
            Assert.Contains("analytics: WifiSettingChanged {state=True}", output);
            Assert.True(DownloadManager.instance.downloadOverWifiOnly);

            // A second Launch on the same run reuses its data folder, so the Wi-Fi choice must
            // survive this restart.
            run.Launch("wait 5");
            Assert.True(Home.downloadOnlyOnWifiCanvas.transform.Find("Checkmark").gameObject.activeSelf);
            Assert.True(DownloadManager.instance.downloadOverWifiOnly);
        }

        [Fact]
        public void TenTapsOnTheVersionRevealTheChannelsAndDraftReloadsItsStories()
        {
            var run = new PlayerRun();
            // Nine taps, one short of ten, must not yet show the channel switcher.
            string taps = string.Concat(Enumerable.Repeat(";click TabContainer/Settings/VersionCanvas/Version", 9));
            run.Launch(ToHome + ";click TabContainer/right" + taps + ";wait 1");
            Assert.Null(GameObject.Find("ChannelSwitching"));

            string output = run.Then("click TabContainer/Settings/VersionCanvas/Version;wait 1");
            Assert.Contains("analytics: ChannelSwitchingActivated", output);
            Assert.NotNull(GameObject.Find("ChannelSwitching"));

            // The draft channel is expected to give three panels whose collection titles start
            // with [DRAFT].
            output = run.Then("click TabContainer/Settings/ChannelSwitching/DRAFT;wait 4");
            Assert.Contains("channels/draft/.json -> ", output);
            Assert.Equal(3, Home.storyPanels.Count);
            Assert.StartsWith("[DRAFT]", FirebaseManager.instance.getCollection(Panel(0).id).title);
        }

        [Fact]
        public void ShortcutsPrintTheHelpReloadChannelsAndOpenStories()
        {
            var run = new PlayerRun();
            Assert.Contains("ImageManager : 33 images cached", run.Launch("wait 3;key I"));
            string help = run.Then(Accept + ";wait 5;key F1");
            foreach (string line in new[] { "F1", "Prints this help", "reload with dev channel", "Alpha8", "Open Story 7" }) Assert.Contains(line, help);

            Assert.Contains("channels/dev/.json -> ", run.Then("key D;wait 4"));
            Assert.Equal(2, Home.storyPanels.Count);
            Assert.Contains("channels/draft/.json -> ", run.Then("key S;wait 4"));
            Assert.Contains("channels/published/.json -> ", run.Then("key R;wait 4"));
            Assert.Contains("scene: StoryScene loaded", run.Then("key Alpha1;wait 2"));
        }

        [Fact]
        public void OneShortcutIsKeptPerKey()
        {
            var run = new PlayerRun();
            run.Launch(ToHome);
            int calls = 0;
            // The second registration for P replaces the first: one press adds 10, not 11, and the
            // help lists only the second description.
            ShortcutHelper.instance.registerShortcut(KeyCode.P, () => calls += 1, "first");
            ShortcutHelper.instance.registerShortcut(KeyCode.P, () => calls += 10, "second");
            string help = run.Then("key P;key F1");
            Assert.Equal(10, calls);
            Assert.Contains("second", help);
            Assert.DoesNotContain("first", help);
        }
    }
}
