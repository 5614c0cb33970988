/*
 * Opens stories from the home carousel through PlayerRun's panel paths and checks the story list,
 * quick launch, the next-content indices, gallery navigation, single images and the thumbnail
 * caches. The Title and Story helpers read whichever title object and story controller the current
 * scene holds.
 */
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.PlayerRun;

namespace Tests
{
    /// <summary>Story screens, the gallery, single images and the image caches.</summary>
    public class StoryGalleryTests
    {

        static string Title { get { return GameObject.Find("Title").GetComponentInChildren<TMP_Text>().text; } }
        static StorySceneController Story { get { return Object.FindObjectOfType<StorySceneController>(); } }

        [Fact]
        public void ExploringAStoryListsItsItemsInOrderAndBackReturnsHome()
        {
            var run = new PlayerRun();
            string output = run.Launch(ToHome + ";click " + Harbour + "Explore;wait 4");
            Assert.Contains("scene: StoryScene loaded", output);
            Assert.Equal("Harbour Mornings", Story.StoryTitle.GetComponent<TMP_Text>().text);
            Assert.Equal("Life on a working harbour.", Story.StorySubtitle.GetComponent<TMP_Text>().text);
            // Thumbnails and type icons are listed in story order, so the two sequences pair up
            // index by index.
            Assert.Equal(new[] { "dawn-th.jpg", "nets-th.png", "boats-th.png", "breakwater-th.jpg" },
                Story.panels.Select(p => p.transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTexture.name));
            Assert.Equal(new[] { "icon_video360", "icon_video", "icon_gallery", "icon_image360" },
                Story.panels.Select(p => p.transform.Find("ContentDetails/ContentIcon").GetComponent<UnityEngine.UI.RawImage>().texture.name));

            Assert.Contains("scene: HomeScene loaded", run.Then("click Back Button/bg;wait 3"));
            run.Then("click " + Harbour + "Explore;wait 4");
            // The Back button and the back command both return home; only the command's analytics
            // event is checked.
            output = run.Then("back;wait 3");
            Assert.Contains("analytics: BackClicked {screen=story}", output);
            Assert.Contains("scene: HomeScene loaded", output);

            run.Then("click " + Harbour + "Explore;wait 4");
            // With the network cut, opening an item sends the run back to the start-up scene.
            Assert.Contains("scene: StartupScene loaded", run.Then("network none;click ContentPanel(Clone)#3/Panel;wait 2"));
        }

        [Fact]
        public void QuickLaunchOpensTheDefaultContentElseTheFirstItem()
        {
            var run = new PlayerRun();
            string output = run.Launch(ToHome + ";click " + Harbour + "QuickLaunch;wait 3");
            // Harbour's quick launch opens vid-harbour-nets in the video scene, while Forest's
            // opens a gallery on Bracket Fungus.
            Assert.Contains("content_id=vid-harbour-nets", output);
            Assert.Contains("scene: VideoScene loaded", output);

            output = run.Launch("wait 4;click " + Forest + "QuickLaunch;wait 3");
            Assert.Contains("scene: GalleryScene loaded", output);
            Assert.Equal("Bracket Fungus", Title);
        }

        [Fact]
        public void TheNextContentIndexFollowsTheStoryOrderAndEndsAtTheLastItem()
        {
            new PlayerRun().Launch(ToHome + ";click " + Harbour + "Explore;wait 4");
            Story.SetNextContentVisualizer("vid-harbour-nets");
            // vid-harbour-nets is index 1, with index 2 next. For img-harbour-pano and for an
            // unknown id, the current index keeps its previous value and the next becomes -1. The
            // unknown id after vid-harbour-dawn at index 0 shows this.
            Assert.Equal((1, 2), (StorySceneController.CurrentContentIndex, StorySceneController.NextContentIndex));
            Story.SetNextContentVisualizer("img-harbour-pano");
            Assert.Equal((1, -1), (StorySceneController.CurrentContentIndex, StorySceneController.NextContentIndex));
            Story.SetNextContentVisualizer("vid-harbour-dawn");
            Story.SetNextContentVisualizer("unknown");
            Assert.Equal((0, -1), (StorySceneController.CurrentContentIndex, StorySceneController.NextContentIndex));
        }

        /// <summary>
        /// The current dot is the one indicator coloured Colors.secondaryDark; Single fails the
        /// test if none or more than one is.
        /// </summary>
        static string CurrentDot()
        {
            var pager = GameObject.Find("GalleryPager").transform;
            return pager.Cast<Transform>().Where(t => t.name.StartsWith("Indicator") && t.GetComponent<Renderer>().material.color == Colors.secondaryDark).Select(t => t.name).Single();
        }

        [Fact]
        public void GalleryWalksByPanelsArrowsSwipesAndDotsWithoutWrapping()
        {
            var run = new PlayerRun();
            run.Launch(ToHome + ";click " + City + "Explore;wait 4;click ContentPanel(Clone)#3/Panel;wait 3");
            Assert.Equal("Noodle Stall", Title);
            Assert.Equal("Indicator0", CurrentDot());
            // 3.5 by 1.96875 is 16:9, and the y position works out to 0.5 - 0.765625 = -0.265625.
            Assert.Equal(new Vector3(3.5f, 1.96875f, 1), GameObject.Find("ImageMain").transform.localScale);
            Assert.Equal(0.5f - (3.5f - 1.96875f) / 2, GameObject.Find("ImageMain").transform.localPosition.y, 4);   // the bottom edge stays on the baseline
            // The first item has no left neighbour, and the left swipe below leaves it in place,
            // so the gallery does not wrap.
            Assert.Null(GameObject.Find("ImageLeft"));

            run.Then("swipe left;wait 0.5");
            Assert.Equal("Noodle Stall", Title);
            run.Then("click ImageRight;wait 0.5;click ImageRight;wait 0.5");
            Assert.Equal("The Square", Title);
            Assert.Equal("Indicator2", CurrentDot());
            // The third item is shown as a mono skybox, with the environment and the main image
            // hidden.
            Assert.Equal("monoSkybox", RenderSettings.skybox.name);
            Assert.Equal("square.png", RenderSettings.skybox.mainTexture.name);
            Assert.Null(GameObject.Find("Environment"));
            Assert.Null(GameObject.Find("ImageMain"));

            run.Then("click ArrowLeft;wait 0.5");
            Assert.Equal("Indicator1", CurrentDot());
            // Going back to the second item restores a linear image with the environment; two
            // right swipes from there reach the sbsSkybox.
            Assert.Equal("linearSkybox", RenderSettings.skybox.name);
            Assert.NotNull(GameObject.Find("Environment"));
            run.Then("swipe right;wait 0.5;swipe right;wait 0.5");
            Assert.Equal("sbsSkybox", RenderSettings.skybox.name);
            // Jumping to the last dot, then clicking the image and swiping right, stays on
            // Indicator4; the first dot jumps back to the first item.
            run.Then("click GalleryPager/Indicator4;wait 0.5;click ImageMain;wait 0.5;swipe right;wait 0.5");
            Assert.Equal("Indicator4", CurrentDot());
            run.Then("click GalleryPager/Indicator0;wait 0.5");
            Assert.Equal("Noodle Stall", Title);

            Assert.Contains("scene: StoryScene loaded", run.Then("click Back Button/bg;wait 3"));
        }

        [Fact]
        public void ASingleImageShowsAloneAndBackReturnsToTheStory()
        {
            var run = new PlayerRun();
            run.Launch(ToHome + ";click " + Forest + "Explore;wait 4;click ContentPanel(Clone)#1/Panel;wait 3");
            Assert.Equal("Bracket Fungus", Title);
            // 2.625 by 3.5 is a 3:4 portrait, and a lone image shows no neighbours, arrows or
            // pager.
            Assert.Equal(new Vector3(2.625f, 3.5f, 1), GameObject.Find("ImageMain").transform.localScale);
            Assert.Equal("fungus.png", GameObject.Find("ImageMain").GetComponent<Renderer>().material.mainTexture.name);
            foreach (string name in new[] { "ImageLeft", "ImageRight", "ArrowLeft", "ArrowRight", "GalleryPager/Indicator0" })
                Assert.Null(GameObject.Find(name));
            Assert.Contains("scene: StoryScene loaded", run.Then("back;wait 3"));
            Assert.Equal("The Old Forest", Story.StoryTitle.GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void ThumbnailsComeFromMemoryOnASecondVisitAndFromDiskAfterARestart()
        {
            var run = new PlayerRun();
            run.Launch(ToHome + ";click " + City + "Explore;wait 4;back;wait 3");
            string second = run.Then("click " + City + "Explore;wait 4");
            Assert.Contains("scene: StoryScene loaded", second);
            // The second visit prints no www: lines, so the thumbnails come from memory, and one
            // of them has been written to the cache folder on disk.
            Assert.DoesNotContain("www:", second);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "cache", "market-th.jpg")));

            string restart = run.Launch("wait 5");
            Assert.DoesNotContain("v2/media/", restart);
            // After the relaunch nothing is fetched from v2/media/. The 528 bytes are a 16-byte
            // header plus 64 x 32 in 8 x 8 blocks, which is 8 x 4 = 32 blocks of 16 bytes.
            Assert.Contains("/files/cache/ice-cover.astc -> 528 bytes", restart);
            var ice = Player.Host.Resolve("Story Panel Parent/StoryPanel(Clone)#8/Panel").GetComponent<Renderer>().material.mainTexture as Texture2D;
            Assert.Equal((64, 32, TextureFormat.ASTC_RGB_8x8), (ice.width, ice.height, ice.format));
        }
    }
}
