/*
 * Checks behaviour that spans scenes by reading the text log that a run returns: lines such as
 * "scene: X loaded", "analytics: …" and "sound: …", and echoed commands that start with "> ".
 * Command scripts drive deep-link launches, an analytics walk through a story and its gallery,
 * button sounds with music fading for video, and the back button in each scene. TimeOf turns a
 * logged line into its timestamp, so a delay can be measured between two lines.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using UnityEngine;
using Xunit;
using static Tests.PlayerRun;

namespace Tests
{
    /// <summary>Deep links, analytics, sounds and music, the back button.</summary>
    public class CrossSceneTests
    {

        [Theory]
        [InlineData("vid-rehearsal", "VideoScene")]
        [InlineData("gal-city-lights", "GalleryScene")]
        [InlineData("img-forest-fungi", "GalleryScene")]
        public void ADeepLinkOpensItsContentAloneAndTheFirstBackGoesHomeThroughStartup(string id, string scene)
        {
            var run = new PlayerRun();
            // A deep-link launch must load only the linked content's scene, never the home scene,
            // and leave no ContentManagement object behind.
            string output = run.Launch(ToHome, deeplink: id);
            Assert.Contains("scene: " + scene + " loaded", output);
            Assert.DoesNotContain("HomeScene", output);
            Assert.Null(Object.FindObjectOfType<ContentManagement>());

            output = run.Then("back;wait 6");
            // The first back passes through the startup scene before home, and the link is marked
            // consumed so it does not open again.
            Assert.True(output.IndexOf("scene: StartupScene loaded") < output.IndexOf("scene: HomeScene loaded"));
            Assert.True(DeeplinkManager.instance.consumed);
            Assert.DoesNotContain("Exception", run.Then("swipe right;wait 1"));   // the content scene is gone

            // An unknown id must not open the content scene; the home scene is expected in
            // run.Output instead.
            Assert.DoesNotContain(scene, run.Launch("wait 5", deeplink: "no-such-id"));
            Assert.Contains("scene: HomeScene loaded", run.Output);
        }

        [Fact]
        public void EveryEventOfAWalkReachesAnalyticsWithItsParameters()
        {
            var run = new PlayerRun();
            // Walk: open a story, its third panel, step right once, then go back; each analytics
            // line below must appear in exactly this text, parameters included.
            string output = run.Launch(ToHome + ";click " + City + "Explore;wait 4;click ContentPanel(Clone)#3/Panel;wait 3;click ImageRight;wait 1;back;wait 3");
            foreach (string line in new[] {
                "analytics: screen_visit {screen_name=main_menu}",
                "analytics: StorySelected {story_id=col-city}",
                "analytics: screen_visit {screen_name=story}",
                "analytics: ContentSelected {content_id=gal-city-lights, content_title=City Lights, story_id=col-city, story_title=City After Dark}",
                "analytics: screen_visit {screen_name=gallery}",
                "analytics: GalleryNavigation {item_clicked=IMAGE_RIGHT, content_id=gal-city-lights, content_title=City Lights}",
                "analytics: BackClicked {screen=gallery}" })
                Assert.Contains(line, output);
        }

        static float TimeOf(string output, string text)
        {
            // First throws when no line contains text; the pattern takes the number inside square
            // brackets, so a line holding "[ 12.35]" gives 12.35, and a line without brackets
            // leaves an empty group that float.Parse rejects.
            var line = output.Split('\n').First(l => l.Contains(text));
            return float.Parse(Regex.Match(line, @"\[\s*([\d.]+)\]").Groups[1].Value, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ButtonsSoundAndActAfterTheTapAndMusicFadesOutForVideo()
        {
            var run = new PlayerRun();
            run.Launch(ToHome);
            var music = SfxPlayer.instance.bgm;
            Assert.True(music.isPlaying);
            Assert.Equal(0.6f, music.volume, 2);

            string output = run.Then("click " + City + "Explore;wait 4;enter Back Button/bg;click Back Button/bg;wait 3");
            Assert.Contains("sound: hover", output);
            Assert.Contains("sound: tap", output);
            float clicked = TimeOf(output, "> click Back Button/bg");
            // Home must load between 1.14 and 1.25 s after the logged click: 0.15 s, plus a window
            // of 0.99 to 1.1 s.
            Assert.InRange(TimeOf(output, "scene: HomeScene loaded") - clicked, 0.15f + 0.99f, 0.15f + 1.1f);

            output = run.Then("click " + City + "QuickLaunch;wait 1");
            // Quick launch into video starts lowering the music below 0.6; two seconds later the
            // music is stopped at volume 0.
            Assert.True(music.volume < 0.6f);
            output = run.Then("wait 2");
            Assert.Contains("sound: stop music", output);
            Assert.Equal(0f, music.volume);
        }

        [Fact]
        public void TheHeadsetBackButtonRoutesByScene()
        {
            var run = new PlayerRun();
            string output = run.Launch("wait 3;back;wait 2");
            // Only two scene loads appear in the whole log, so back on the notice opened nothing
            // new.
            Assert.Equal(2, Regex.Matches(run.Output, "scene:").Count);   // startup and the full notice stay
            run.Then(Accept + ";wait 5");
            Assert.DoesNotContain("scene:", run.Then("back;wait 2"));   // home stays
            output = run.Then("click " + City + "Explore;wait 4;click ContentPanel(Clone)#3/Panel;wait 3;back;wait 3");
            // Takes the text after the first echoed back command; the first scene line in it must
            // be the story scene.
            Assert.EndsWith("scene: StoryScene loaded", output.Split("> back")[1].Split('\n').First(l => l.Contains("scene:")).Trim());
            output = run.Then("click ContentPanel(Clone)#1/Panel;wait 3;back;wait 3");
            Assert.Contains("scene: StoryScene loaded", output.Split("> back")[1]);
            Assert.Contains("scene: HomeScene loaded", run.Then("back;wait 3"));
            Assert.Contains("scene: HomeScene loaded", run.Then("click PrivacyPolicyLink;wait 2;back;wait 2"));
        }
    }
}
