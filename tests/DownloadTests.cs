/*
 * Drives downloads with UI command scripts and then checks three things: the texts and presence of
 * objects found by path through Player.Host.Resolve, the ids of the panels in the Downloads tab,
 * and the folder content/<id> under the run's data directory, where a file named sentinel marks a
 * finished download. The network command switches between Wi-Fi, mobile data and none, which holds
 * or resumes the queue. The last two tests skip the UI and call DownloadManager directly with
 * semicolon-separated messages, to check how it splits them and how connection states map to the
 * waiting flag and the overlay text.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.PlayerRun;

namespace Tests
{
    /// <summary>Downloads from the content scenes and the Downloads tab.</summary>
    public class DownloadTests
    {
        const string ExploreHarbour = "click " + Harbour + "Explore;wait 4";
        const string CM = "ContentManagement/";
        const string VideoCM = "VideoPlayerController/MenuUI/ContentManagement/";
        /// <summary>
        /// Both waiting texts break onto two lines; Wifi is expected when downloads are limited to
        /// Wi-Fi, and Internet otherwise.
        /// </summary>
        const string Wifi = "Waiting for\nWi-Fi...", Internet = "Waiting for\ninternet...";

        /// <summary>
        /// Shown counts a null from Resolve as absent; Text assumes the object exists and carries a
        /// TMP_Text.
        /// </summary>
        static string Text(string path) { return Player.Host.Resolve(path).GetComponent<TMP_Text>().text; }
        static bool Shown(string path) { return Player.Host.Resolve(path) != null; }
        static string Folder(PlayerRun run, string id) { return Path.Combine(run.Data, "content", id); }
        /// <summary>
        /// Sorted so that assertions don't depend on panel order; each panel must carry a
        /// ContentPanelTag.
        /// </summary>
        static string[] Listed { get { return Home.storyPanels.Select(p => p.GetComponent<ContentPanelTag>().id).OrderBy(id => id).ToArray(); } }

        /// <summary>The path of the Downloads panel of that content.</summary>
        static string PanelOf(string id)
        {
            // Tries ContentPanel(Clone)#1, #2 and so on until Resolve returns null, and then
            // throws; the first panel whose tag id matches wins.
            for (int i = 1; ; i++)
            {
                var go = Player.Host.Resolve("ContentPanel(Clone)#" + i) ?? throw new ArgumentException("no panel " + id);
                if (go.GetComponent<ContentPanelTag>().id == id) return "ContentPanel(Clone)#" + i;
            }
        }

        static int Percent(string text)
        {
            // Only whole digits followed by a percent sign pass, so "42%" gives 42, while
            // "Queued..." or a waiting text fails the test.
            Assert.Matches(@"^\d+%$", text);
            return int.Parse(text.TrimEnd('%'));
        }

        [Fact]
        public void AGalleryDownloadsWithItsPercentCancelsAndIsDeletedOnReturnToTheStory()
        {
            var run = new PlayerRun();
            run.Launch(ToHome + ";" + ExploreHarbour + ";click ContentPanel(Clone)#3/Panel;wait 3;click " + CM + "DownloadButton");
            // Straight after the click the download is only queued; one second later the percent
            // must lie strictly between 0 and 100.
            Assert.Equal("Queued...", Text(CM + "ProgressText"));
            run.Then("wait 1");
            Assert.InRange(Percent(Text(CM + "ProgressText")), 1, 99);
            Assert.False(Shown(CM + "DownloadButton"));

            run.Then("click " + CM + "CancelButton;wait 0.5");
            Assert.True(Shown(CM + "DownloadButton"));
            Assert.False(Shown(CM + "ProgressText"));
            // Cancelling restores the download button and removes the partial folder.
            Assert.False(Directory.Exists(Folder(run, "gal-harbour-boats")));

            run.Then("click " + CM + "DownloadButton;wait 4");
            Assert.True(Shown(CM + "DeleteButton"));
            Assert.True(File.Exists(Path.Combine(Folder(run, "gal-harbour-boats"), "sentinel")));

            run.Then("click " + CM + "DeleteButton");
            Assert.True(Shown(CM + "DeleteConfirmation"));
            run.Then("click " + CM + "DeleteConfirmation/DeleteNoButton");
            Assert.False(Shown(CM + "DeleteConfirmation"));
            Assert.True(Shown(CM + "DeleteButton"));
            // No closes the confirmation and keeps the download. Yes leaves the folder in place
            // until the story scene loads, and it is gone after that.
            run.Then("click " + CM + "DeleteButton;click " + CM + "DeleteConfirmation/DeleteYesButton;wait 0.5");
            Assert.True(Directory.Exists(Folder(run, "gal-harbour-boats")));
            Assert.Contains("scene: StoryScene loaded", run.Then("wait 3"));
            Assert.False(Directory.Exists(Folder(run, "gal-harbour-boats")));
        }

        [Fact]
        public void WifiOnlyOnMobileDataWaitsForWifiThenResumes()
        {
            var run = new PlayerRun();
            // The Wi-Fi-only checkbox is ticked in the center tab while on mobile data, so the
            // video download stays queued and no folder is created.
            string output = run.Launch(ToHome + ";network data;click TabContainer/center;wait 1;click DownloadOnlyOnWifiCanvas/Checkbox;click TabContainer/left;wait 1;"
                + ExploreHarbour + ";click ContentPanel(Clone)#1/Panel;wait 4;tap;wait 0.5;click " + VideoCM + "DownloadButton;wait 2");
            Assert.Contains("downloader: paused", output);   // ticked without Wi-Fi: the app pauses the queue
            Assert.Equal("Queued...", Text(VideoCM + "ProgressText"));
            Assert.False(Directory.Exists(Folder(run, "vid-harbour-dawn")));

            // Switching to Wi-Fi must resume the download within 0.3 s and finish it 1.5 s later.
            run.Then("network wifi;wait 0.3");
            Assert.InRange(Percent(Text(VideoCM + "ProgressText")), 1, 99);
            run.Then("wait 1.5");
            Assert.True(Shown(VideoCM + "DeleteButton"));
            Assert.True(File.Exists(Path.Combine(Folder(run, "vid-harbour-dawn"), "sentinel")));
        }

        [Fact]
        public void DownloadsTabListsFinishedAndQueuedDownloadsAndCancelRemovesThePanel()
        {
            var run = new PlayerRun();
            // Panel #4 downloads fully; panel #3 is queued with no network, so it shows the
            // internet waiting text.
            run.Launch(ToHome + ";" + ExploreHarbour + ";click ContentPanel(Clone)#4/Panel;wait 3;click " + CM + "DownloadButton;wait 1.5;click Back Button/bg;wait 3;"
                + "click ContentPanel(Clone)#3/Panel;wait 3;network none;click " + CM + "DownloadButton;wait 0.5");
            Assert.Equal(Internet, Text(CM + "ProgressText"));
            run.Then("click Back Button/bg;wait 3;click Back Button/bg;wait 3;click TabContainer/center;wait 1");
            // The tab lists both the finished and the queued download; only the queued one has an
            // overlay, and the tab's spinner shows while it waits.
            Assert.Equal(new[] { "gal-harbour-boats", "img-harbour-pano" }, Listed);
            Assert.False(Shown(PanelOf("img-harbour-pano") + "/Panel/DownloadOverlay(Clone)"));
            string overlay = PanelOf("gal-harbour-boats") + "/Panel/DownloadOverlay(Clone)/";
            Assert.Equal(Internet, Text(overlay + "Text"));
            Assert.True(Shown("TabContainer/center/SpinnerCanvas"));

            run.Then("network wifi;wait 0.5");
            Assert.InRange(Percent(Text(overlay + "Text")), 1, 99);
            // Cancelling from the overlay logs DownloadCancelled, drops the panel, hides the
            // spinner and deletes the partial folder.
            Assert.Contains("DownloadCancelled {content_id=gal-harbour-boats}", run.Then("click " + overlay + "Cancel;wait 0.5"));
            Assert.Equal(new[] { "img-harbour-pano" }, Listed);
            Assert.False(Shown("TabContainer/center/SpinnerCanvas"));
            Assert.False(Directory.Exists(Folder(run, "gal-harbour-boats")));
        }

        [Fact]
        public void ADownloadOpensFromTheDownloadsTabOffline()
        {
            var run = new PlayerRun();
            run.Launch(ToHome + ";" + ExploreHarbour + ";click ContentPanel(Clone)#1/Panel;wait 4;tap;wait 0.5;click " + VideoCM + "DownloadButton;wait 1.5");
            // Relaunches offline; the finished video must open from the tab and play the file in
            // its content folder.
            run.Launch("wait 5;click TabContainer/center;wait 1", offline: true);
            string output = run.Then("click " + PanelOf("vid-harbour-dawn") + "/Panel;wait 4");
            Assert.Contains("scene: VideoScene loaded", output);
            Assert.Contains("player: setDataSource " + Path.Combine(Folder(run, "vid-harbour-dawn"), "dawn-amb.mp4"), output);
        }

        [Fact]
        public void DownloadsTabIsEmptyThenListsOnlyFoldersWithContentAndSentinelAndPauseClearsUnfinishedOnes()
        {
            var run = new PlayerRun();
            // With nothing downloaded, the tab shows its empty message and lists no panels.
            run.Launch(ToHome + ";click TabContainer/center;wait 1");
            Assert.True(Shown("NoLocalContentMessage"));
            Assert.Empty(Listed);

            const string json = "{\"id\":\"img-forest-fungi\",\"type\":\"IMAGE\",\"title\":\"Bracket Fungus\",\"display_format\":\"linear\",\"thumbnail\":\"fungus-th.png\",\"image_url\":\"fungus.png\"}";
            // Three hand-made folders: fungi has content.json, sentinel and thumbnail; pano has
            // only content.json; boats has only a sentinel. Switching tabs reloads the list, and
            // only fungi must appear.
            foreach (string id in new[] { "img-forest-fungi", "img-harbour-pano", "gal-harbour-boats" }) Directory.CreateDirectory(Folder(run, id));
            File.WriteAllText(Path.Combine(Folder(run, "img-forest-fungi"), "content.json"), json);
            File.WriteAllText(Path.Combine(Folder(run, "img-forest-fungi"), "sentinel"), "");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "feed", "media", "fungus-th.png"), Path.Combine(Folder(run, "img-forest-fungi"), "fungus-th.png"));
            File.WriteAllText(Path.Combine(Folder(run, "img-harbour-pano"), "content.json"), json);   // no sentinel
            File.WriteAllText(Path.Combine(Folder(run, "gal-harbour-boats"), "sentinel"), "");        // no content.json

            run.Then("click TabContainer/left;wait 1;click TabContainer/center;wait 1");
            Assert.Equal(new[] { "img-forest-fungi" }, Listed);
            Assert.False(Shown("NoLocalContentMessage"));
            Assert.Equal("fungus-th.png", Player.Host.Resolve(PanelOf("img-forest-fungi") + "/Panel").GetComponent<Renderer>().material.mainTexture.name);

            // Pausing deletes a folder that has content.json but no sentinel; a folder with only a
            // sentinel is kept.
            run.Then("pause;resume");
            Assert.False(Directory.Exists(Folder(run, "img-harbour-pano")));
            Assert.True(Directory.Exists(Folder(run, "img-forest-fungi")));
            Assert.True(Directory.Exists(Folder(run, "gal-harbour-boats")));   // a sentinel counts as downloaded

            // The main image is copied in only now, so opening the panel must load it from that
            // folder.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "feed", "media", "fungus.png"), Path.Combine(Folder(run, "img-forest-fungi"), "fungus.png"));
            run.Then("click " + PanelOf("img-forest-fungi") + "/Panel;wait 3");
            Assert.Equal("fungus.png", GameObject.Find("ImageMain").GetComponent<Renderer>().material.mainTexture.name);   // beside its content.json
        }

        [Fact]
        public void DownloaderMessagesAreSplitOnSemicolons()
        {
            var run = new PlayerRun();
            run.Launch(ToHome);
            var dm = DownloadManager.instance;
            var panel = new GameObject("Panel");
            // A hand-built panel tagged gal-b with an overlay child lets the manager find an
            // overlay for gal-b.
            panel.AddComponent<ContentPanelTag>().id = "gal-b";
            var overlay = UnityEngine.Object.Instantiate(Home.downloadOverlayPrefab).GetComponent<DownloadOverlay>();
            overlay.transform.SetParent(panel.transform);
            var cm = new GameObject("CM").AddComponent<ContentManagement>();
            cm.progressText = new GameObject("Progress").AddComponent<TextMeshPro>();
            dm.contentManagement = cm;
            dm.setIds("col-harbour", "gal-b");

            // The queue message keeps its order and its duplicates, and its first id becomes the
            // downloading one; vid-a has no panel, so no overlay is picked.
            dm.sendQueue("vid-a;gal-b;gal-b");
            Assert.Equal(new[] { "vid-a", "gal-b", "gal-b" }, dm.queuedIds);
            Assert.Equal("vid-a", dm.downloadingId);
            Assert.True(dm.isDownloaderActive());
            Assert.Null(dm.downloadOverlay);

            // Naming gal-b as the downloading id finds the overlay of its panel.
            dm.sendDownloadingId("gal-b");
            Assert.Same(overlay, dm.downloadOverlay);
            // The fraction after the semicolon's number is dropped: 42.7 shows 42% both on the
            // overlay and on the content text, which setIds tied to gal-b.
            dm.updateDownloadProgress("gal-b;42.7");
            Assert.Equal(("42%", "42%"), (overlay.text.text, cm.progressText.text));
            // A vid-a message still sets the overlay, to 99% from 99.7, while the gal-b content
            // text keeps 42%.
            dm.updateDownloadProgress("vid-a;99.7");
            Assert.Equal(("99%", "42%"), (overlay.text.text, cm.progressText.text));   // the overlay is the downloading one's

            // An empty queue message empties the list, sets the downloading id to an empty string
            // and stops the downloader.
            dm.sendQueue("");
            Assert.Empty(dm.queuedIds);
            Assert.Equal("", dm.downloadingId);
            Assert.False(dm.isDownloaderActive());
        }

        [Fact]
        public void NetworkStatesSetTheWaitingFlagAndTheOverlayText()
        {
            var run = new PlayerRun();
            run.Launch(ToHome);
            var dm = DownloadManager.instance;
            // The overlay is attached to no panel, yet each state change must still reach its
            // text.
            var overlay = UnityEngine.Object.Instantiate(Home.downloadOverlayPrefab).GetComponent<DownloadOverlay>();
            foreach (bool wifiOnly in new[] { false, true })
            {
                if (wifiOnly) dm.enableDownloadOverWifiOnly(); else dm.disableDownloadOverWifiOnly();
                foreach (bool wifi in new[] { true, false })
                    foreach (bool data in new[] { true, false })
                    {
                        dm.onNetworkStateChanged(wifi + ";" + data);
                        // With Wi-Fi only, any state without Wi-Fi waits; otherwise the queue
                        // waits only when both Wi-Fi and data are off. For example, wifi false and
                        // data true give Queued... when Wi-Fi only is off, but the Wi-Fi waiting
                        // text when it is on.
                        bool waiting = wifiOnly ? !wifi : !wifi && !data;
                        // The inputs are part of the compared tuple, so a failure shows which case
                        // broke.
                        Assert.Equal((wifiOnly, wifi, data, waiting), (wifiOnly, wifi, data, dm.waitingForConnection));
                        Assert.Equal(waiting ? (wifiOnly ? Wifi : Internet) : "Queued...", overlay.text.text);
                    }
            }
        }
    }
}
