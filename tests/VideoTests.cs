/*
 * Tests the video player by driving a scripted run through semicolon-separated commands such as
 * click, tap, wait, network, pause and key, then reading the log text each step returns and the
 * live scene components. Most tests create a PlayerRun, call Launch with a chain that starts from
 * home, then call Then for later steps. The static helper properties search the scene again on
 * each access, so they see whatever scene the last step loaded. The last tests call autoplay and
 * controller methods directly, and one checks how the preferred audio representation is ranked.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.PlayerRun;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The video player, autoplay, play next and the P key.</summary>
    public class VideoTests
    {
        /// <summary>
        /// Hierarchy path prefixes: command strings and Resolve calls append a child name to them.
        /// </summary>
        const string Controls = "VideoPlayerController/PlayerControls/ControlsCanvas/";
        const string Next = "VideoPlayerController/MenuUI/PlayNextButton/";
        /// <summary>
        /// Begins with a semicolon so it can be appended to an existing command chain without a
        /// separator.
        /// </summary>
        const string Play = ";click " + Controls + "PlayButton";

        /// <summary>
        /// FindObjectOfType runs on every access, so after a scene load this returns the new
        /// scene's controller, not a stale one.
        /// </summary>
        static VideoPlayerController Vpc { get { return Object.FindObjectOfType<VideoPlayerController>(); } }
        static PlayerControls Pc { get { return Object.FindObjectOfType<PlayerControls>(); } }
        static Autoplay Auto { get { return Object.FindObjectOfType<Autoplay>(); } }
        /// <summary>
        /// Read only after the play-next button has been entered, which is when the tests expect
        /// its title text to be set.
        /// </summary>
        static string NextTitle { get { return Player.Host.Resolve(Next + "NextContentTitle").GetComponent<TMP_Text>().text; } }

        // A click on the seekbar at the world point of fraction p (no recentre).
        static string Seek(float p) { return ";click " + Controls + "Seekbar " + ((p * 440.97f - 220.485f) * 0.01f).ToString(CultureInfo.InvariantCulture) + " -1 3"; }

        [Fact]
        public void VideoPlaysItsPreferredStreamWithDetailsControlsAndSeek()
        {
            var run = new PlayerRun();
            string output = run.Launch(ToHome + ";click " + Music + "QuickLaunch;wait 3");
            Assert.Contains("www: https://content-feed.example/v2/media/orch-amb.mpd -> ", output);
            Assert.Equal("Skybox360TB", RenderSettings.skybox.name);
            Assert.Null(GameObject.Find(Controls + "Seekbar"));
            Assert.Equal("Rehearsal Room", Vpc.contentDetailObjects.titleTMP.text);
            string credits = Vpc.creditsTmp.text;
            Assert.Contains("Producers\nANN LEE\nBOB STONE<", credits);
            Assert.Equal(5, Regex.Matches(credits, "<size=22>").Count);

            // A tap brings up the controls and the play-next button and leaves the video paused.
            run.Then("tap;wait 0.1");
            Assert.False(Vpc.IsPlaying());
            Assert.NotNull(GameObject.Find(Next + "Button"));
            // Seek(0.75f) clicks x = (0.75 * 440.97 - 220.485) * 0.01 ≈ 1.102, which is 75% of
            // this 40 s video, or 30 s.
            Assert.Contains("player: seek to 30.000 s", run.Then(Seek(0.75f) + ";wait 0.1"));
            Assert.Equal("00:30", Pc.ElapsedText.text);
            Assert.Equal(0.75f, Pc.ProgressBar.localScale.x, 3);

            // From 30 s, 2.5 s of play reaches 32.5 s, and the label shows whole seconds as 00:32.
            run.Then(Play + ";wait 2.5");
            Assert.True(Vpc.IsPlaying());
            Assert.Equal(("00:32", "00:40"), (Pc.ElapsedText.text, Pc.DurationText.text));
            Assert.Null(GameObject.Find(Controls + "PauseButton"));
            // Back leaves the video and reloads the story scene.
            Assert.Contains("scene: StoryScene loaded", run.Then("back;wait 3"));
        }

        [Fact]
        public void ALostConnectionOrAnAppPauseStopsTheVideoUntilItsReturn()
        {
            var run = new PlayerRun();
            // The log line gives the chosen stream and its 24 s length.
            Assert.Contains("dawn-amb.mpd (24 s", run.Launch(ToHome + ";click " + Harbour + "Explore;wait 4;click ContentPanel(Clone)#1/Panel;wait 3"));
            // Losing the network shows the lost-connection text and stops playback. Restoring wifi
            // hides the text and resumes playback.
            run.Then("network none;wait 0.5");
            Assert.True(Vpc.internetConnectionLostTMP.gameObject.activeSelf);
            Assert.False(Vpc.IsPlaying());
            run.Then("network wifi;wait 0.5");
            Assert.False(Vpc.internetConnectionLostTMP.gameObject.activeSelf);
            Assert.True(Vpc.IsPlaying());

            Assert.Contains("player: pause at", run.Then("pause"));
            Assert.False(Vpc.IsPlaying());
            run.Then("resume");
            Assert.True(Vpc.IsPlaying());
            // After a tap has paused the video, an app pause and resume leave it paused.
            run.Then("tap;pause;resume");
            Assert.False(Vpc.IsPlaying());
        }

        [Fact]
        public void AFlatVideoPausesAtItsEndWithBothLabelsAtTheDuration()
        {
            var run = new PlayerRun();
            run.Launch(ToHome + ";click " + Harbour + "QuickLaunch;wait 3");
            Assert.NotNull(GameObject.Find(Controls + "PauseButton"));
            string output = run.Then("wait 12");   // its story has no later video: no countdown in the last 12 s
            Assert.Equal("00:13", Pc.ElapsedText.text);
            // 98% of 20 s is 19.6 s, so the 2 s wait runs past the end, and the player pauses at
            // exactly 20 s.
            output = run.Then(Seek(0.98f) + ";wait 2");
            Assert.Contains("player: pause at 20.000 s", output);
            Assert.False(Vpc.IsPlaying());
            Assert.Equal(("00:20", "00:20"), (Pc.ElapsedText.text, Pc.DurationText.text));
            Assert.NotNull(GameObject.Find(Controls + "PlayButton"));
        }

        [Fact]
        public void AutoplayCountsDownOpensTheNextVideoAndCancelWaitsForASeekBack()
        {
            var run = new PlayerRun();
            // Seek(0.6f) on the 40 s video lands at 24 s, and 5 s of play leaves 11 s, inside the
            // 12 s countdown window.
            run.Launch(ToHome + ";click " + Music + "QuickLaunch;wait 3;tap" + Seek(0.6f) + Play + ";wait 5");
            Assert.True(Auto.isShowing());
            Assert.Equal("Up next: \"Voices in the Hall\"", Auto.upNextText.text);
            Assert.All(Auto.fuses, f => Assert.Equal(0.1f, f.fillAmount, 2));   // (12 - 11 s left) / 10

            run.Then("click AutoplayFollowCamera/Autoplay/UI/CancelButton/bg;wait 1");
            Assert.False(Auto.isShowing());
            // Cancel hides the countdown. Seeking back out of the window and playing into it again
            // shows the countdown again.
            run.Then("tap" + Seek(0.6f) + Play + ";wait 5");
            Assert.True(Auto.isShowing());
            // Ten more seconds run the countdown out, and the next video opens in a new video
            // scene.
            string output = run.Then("wait 10");
            Assert.Contains("scene: VideoScene loaded", output);
            Assert.Contains("VideoView {format=linear, content_id=vid-choir", output);
        }

        [Fact]
        public void PlayNextShowsTheNextTitleWrapsAndOpensIt()
        {
            var run = new PlayerRun();
            // Entering the button (hover) fills in the next title before any click.
            run.Launch(ToHome + ";click " + Music + "QuickLaunch;wait 3;tap;enter " + Next + "Button;wait 0.1");
            Assert.Equal("Voices in the Hall", NextTitle);
            string output = run.Then("click " + Next + "Button;wait 3");
            // The click logs an event with the current, story and next content ids.
            Assert.Contains("NextClicked {content_id=vid-rehearsal, story_id=col-music, next_content_id=vid-choir}", output);
            Assert.Contains("scene: VideoScene loaded", output);
            Assert.Equal("Voices in the Hall", Vpc.contentDetailObjects.titleTMP.text);

            // The run handle is not kept, and only the title under the button is checked.
            new PlayerRun().Launch(ToHome + ";click " + Harbour + "Explore;wait 4;click ContentPanel(Clone)#2/Panel;wait 3;enter " + Next + "Button");
            Assert.Equal("Boats of the Harbour", NextTitle);

            run = new PlayerRun();
            run.Launch(ToHome + ";click " + City + "Explore;wait 4;click ContentPanel(Clone)#4/Panel;wait 3;enter " + Next + "Button");
            Assert.Equal("The Night Market", NextTitle);   // the last item wraps to the first
            Assert.Contains("VideoView {format=mono, content_id=vid-night-market", run.Then("click " + Next + "Button;wait 3"));
        }

        [Fact]
        public void KeyPFillsThePlaceholderDescription()
        {
            var run = new PlayerRun();
            run.Launch(ToHome + ";click " + Music + "Explore;wait 4;click ContentPanel(Clone)#2/Panel;wait 3");
            Assert.Contains("A choir warms up for its winter concert.", Vpc.contentDetailObjects.descriptionTMP.text);
            // The P key swaps the real description for placeholder text.
            run.Then("key P");
            Assert.Contains("Placeholder description to test layout.", Vpc.contentDetailObjects.descriptionTMP.text);
        }

        /// <summary>
        /// Builds a representation with only the two audio fields the ranking reads.
        /// </summary>
        static Firebase.Representation Rep(string format, string codec) { return new Firebase.Representation { audio_format = format, audio_codec = codec }; }

        /// <summary>
        /// Returns the index of the chosen representation in the array. It is -1 when the choice is
        /// not one of them, for example when it is null.
        /// </summary>
        static int Preferred(params Firebase.Representation[] reps)
        {
            return Array.IndexOf(reps, new Firebase.Video { representations = reps.ToList() }.getPreferredRepresentation());
        }

        [Fact]
        public void PreferredRepresentationRanksAmbixThenTbeThenStereo()
        {
            // AMBIX beats TBE, which beats STEREO. Within one format, OPUS beats AAC, and format
            // and codec match regardless of case.
            Assert.Equal(2, Preferred(Rep("STEREO", "AAC"), Rep("TBE_8_2", "OPUS"), Rep("AMBIX_4", "AAC")));
            Assert.Equal(1, Preferred(Rep("TBE_8_2", "AAC"), Rep("tbe_8_2", "OPUS"), Rep("STEREO", "AAC")));
            Assert.Equal(1, Preferred(Rep("STEREO", "AAC"), Rep("stereo", "opus")));
            // Between two AMBIX entries, AMBIX_1 at index 2 wins over AMBIX_4.
            Assert.Equal(2, Preferred(Rep("AMBIX_4", "AAC"), Rep("TBE_8_2", "OPUS"), Rep("AMBIX_1", "AAC")));
            // With equal formats, the OPUS entry wins. Among the first three cases, the earliest
            // full match wins (index 0 in the next case).
            Assert.Equal(1, Preferred(Rep("AMBIX_4", "AAC"), Rep("ambix_4", "opus"), Rep("AMBIX_4", "AAC")));
            Assert.Equal(0, Preferred(Rep("AMBIX_4", "AAC"), Rep("TBE_8_2", "OPUS"), Rep("STEREO", "AAC")));
            // A MONO-only list yields no preferred representation.
            Assert.Equal(-1, Preferred(Rep("MONO", "AAC")));
        }

        [Fact]
        public void AutoplayArmsOutsideItsWindowFillsInsideAndASeekIntoItDisarms()
        {
            var run = new PlayerRun();
            run.Launch(ToHome + ";click " + City + "Explore;wait 4;click ContentPanel(Clone)#1/Panel;wait 3");
            var auto = Auto;
            auto.OnButtonClick();
            // Times are in milliseconds. At 4 s left the fuse fills (12 - 4) / 10 = 0.8, but the
            // countdown stays hidden because it was never armed from outside the window.
            auto.setTimeLeft(4000);
            Assert.False(auto.isShowing());
            Assert.Equal(0.8f, auto.fuses[0].fillAmount, 3);
            auto.setTimeLeft(12000);   // not inside: the window is less than 12 s left
            // Arming at 12 s and then entering at 5 s shows the countdown and fills the second
            // fuse to (12 - 5) / 10 = 0.7.
            auto.setTimeLeft(5000);
            Assert.True(auto.isShowing());
            Assert.Equal("Up next: \"The Last Tram\"", auto.upNextText.text);   // the image and gallery between are skipped
            Assert.Equal(0.7f, auto.fuses[1].fillAmount, 3);
            // A seek to 11999 ms lands inside the window and disarms, so the next update leaves
            // the fill at 0.7.
            auto.onSeek(11999);
            auto.setTimeLeft(4000);
            Assert.Equal(0.7f, auto.fuses[0].fillAmount, 3);
            // A seek to 12000 ms is outside the window and re-arms, so 4 s left fills 0.8 again.
            auto.onSeek(12000);
            auto.setTimeLeft(4000);
            Assert.Equal(0.8f, auto.fuses[0].fillAmount, 3);
        }

        [Fact]
        public void ASeekbarPointSeeksToItsFractionAlsoAfterARecentre()
        {
            var run = new PlayerRun();
            run.Launch(ToHome + ";click " + Forest + "Explore;wait 4;click ContentPanel(Clone)#2/Panel;wait 3;look 90;tap");
            // After looking 90 degrees and tapping, the seekbar is recentred at (3, -1, 0).
            Assert.Equal(new Vector3(3, -1, 0), GameObject.Find(Controls + "Seekbar").transform.position);
            Assert.Contains("player: seek to 16.000 s", run.Then("click " + Controls + "Seekbar 3 -1 0"));   // x = 0: 50% of 32 s
        }

        [Fact]
        public void AVideoSizeChangeResizesTheTextureOnTheNextUpdate()
        {
            var run = new PlayerRun();
            run.Launch(ToHome + ";wait 2", deeplink: "vid-last-tram");
            Func<Texture> tex = () => Player.Host.Resolve("VideoPlayerController/LinearPlayer").GetComponent<Renderer>().sharedMaterial.mainTexture;
            Assert.Equal((1280, 720), (tex().width, tex().height));
            // The size arrives as a "WIDTHxHEIGHT" string, and the texture keeps its old size
            // until an update runs.
            Vpc.onVideoSizeChanged("1920x1080");
            Assert.Equal(1280, tex().width);
            // A 0.02 s wait lets the next update run and rebuild the texture at 1920x1080.
            run.Then("wait 0.02");
            Assert.Equal((1920, 1080), (tex().width, tex().height));
        }
    }
}
