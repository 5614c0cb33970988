/*
 * Drives the player with PlayerRun command scripts, whose commands are separated by semicolons,
 * and then inspects the live objects left behind: singleton components, the gaze or controller
 * input rig, a spinner's angle, saved settings, and two frame-driven components added by hand.
 * Then continues the current run, while a second Launch on the same PlayerRun serves as the next
 * run. These tests read object state directly rather than parsing the log.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static Tests.PlayerRun;

namespace Tests
{
    /// <summary>The scene components that run in every scene.</summary>
    public class ComponentTests
    {

        [Fact]
        public void SingletonsStayOneAcrossScenesAndGazeReplacesTheControllers()
        {
            var run = new PlayerRun();
            // Launches with gaze input and visits another scene and comes back, so a singleton
            // created again on each scene load would appear twice; FindObjectsOfTypeAll also
            // counts inactive components, and each listed type must occur exactly once.
            run.Launch(ToHome + ";click PrivacyPolicyLink;wait 2;back;wait 2", gaze: true);
            foreach (var type in new[] { typeof(CameraInputSystem), typeof(FirebaseManager), typeof(DownloadManager), typeof(SfxPlayer), typeof(ImageManager), typeof(DeeplinkManager), typeof(GlobalSettings) })
                Assert.Single(Resources.FindObjectsOfTypeAll<Component>(), c => c.GetType() == type);
            Assert.True(GameObject.Find("CameraInputSystem/InputController/GazePointer/GazeCursor") != null);

            // A second launch without gaze must drop the gaze cursor and bring back the right
            // controller.
            run.Launch("wait 5");
            Assert.Null(GameObject.Find("GazeCursor"));
            Assert.NotNull(GameObject.Find("InputController/RightController"));
        }

        [Fact]
        public void SpinnersTurnWithLevelTime()
        {
            var run = new PlayerRun();
            run.Launch(ToHome);
            run.Launch("wait 1.5");
            var spinner = GameObject.Find("SpinnerCanvas/Spinner").transform;
            Assert.Same(Camera.main, spinner.parent.GetComponent<Canvas>().worldCamera);   // CanvasInput
            // The expected angle runs backward at 180 degrees a second: at 1.5 s, 1.5 × 180 % 360
            // = 270 and 360 − 270 = 90; the outer % 360 turns the 360 of time zero into 0.
            Assert.Equal((360 - Time.timeSinceLevelLoad * 180 % 360) % 360, spinner.localEulerAngles.z, 1);
        }

        [Fact]
        public void GlobalSettingsSaveOnTheMainThreadAndLoadOnTheNextRun()
        {
            var run = new PlayerRun();
            run.Launch("wait 1");
            var settings = GlobalSettings.instance;
            settings.Last_Menue.LastMenue = "Downloads";
            settings.Other.USERMODE = true;
            // Setting Save_Prefs requests a save; the flag must be false again after one short
            // wait, with the chosen menu already written to playerprefs.json.
            settings.Save_Prefs = true;
            run.Then("wait 0.1");
            Assert.False(settings.Save_Prefs);
            Assert.Contains("Downloads", System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "playerprefs.json")));

            // The next launch must read the file back: LoadPrefs returns true, the menu is
            // restored, and the bool USERMODE reads as the int 1 through PlayerPrefs.
            run.Launch("wait 1");
            Assert.True(GlobalSettings.instance.LoadPrefs());
            Assert.Equal("Downloads", GlobalSettings.instance.Last_Menue.LastMenue);
            Assert.Equal(1, PlayerPrefs.GetInt("USERMODE"));
            Assert.True(GlobalSettings.instance.isUpToDate());
        }

        [Fact]
        public void SwipeRotationSpinsInTowardItsAngleAndRemovesItselfWhenHidden()
        {
            var run = new PlayerRun();
            run.Launch("wait 0.1");
            var spin = new GameObject("SpinIn").AddComponent<Swipe_Rotation_Script>();
            spin.StartAngle = 90;
            spin.Show_Delay = 2;
            run.Then("wait 0.017");
            // The two expected angles drop by the same fraction on each frame: 22.5 of 90, then
            // about 16.9 of 67.5.
            Assert.Equal(67.5f, spin.transform.localEulerAngles.y, 1);   // a tenth of the gap, 150 per second
            run.Then("wait 0.017");
            Assert.Equal(50.6f, spin.transform.localEulerAngles.y, 1);   // slower as it nears 0
            Assert.Equal(0f, spin.transform.localScale.y);
            run.Then("wait 0.017");
            Assert.Equal(1 / 6f, spin.transform.localScale.y, 3);
            run.Then("wait 0.017");

            spin.Show = false;
            run.Then("wait 0.017");
            // Unity's bool conversion of a destroyed object is false, so the component must
            // survive one frame after Show is cleared and be gone the next.
            Assert.True(spin);
            run.Then("wait 0.017");
            Assert.False(spin);
        }

        [Fact]
        public void AutoplayPanelFollowsTheHeadTheShortWay()
        {
            var run = new PlayerRun();
            run.Launch(ToHome);
            var follower = new GameObject("Follower").AddComponent<AutoplayFollowCamera>();
            follower.panels = new GameObject[0];
            follower.transform.eulerAngles = new Vector3(0, 350, 0);
            run.Then("look 10;wait 0.02");
            // Yaw gained since 350, wrapped so that crossing 360 still counts forward; a turn the
            // long way would give a value near 360. From 350 the short way to 10 is 20 degrees, so
            // a 0.02 s frame must give a step of 0.4.
            float step = (follower.transform.eulerAngles.y - 350 + 360) % 360;
            Assert.Equal(20 * Time.deltaTime, step, 2);
        }
    }
}
