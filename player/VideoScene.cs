// The video scene of the build, as the Unity editor would have saved it.
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// The player with its flat screen, buffering spinner and connection-lost message; the
        /// playback controls (seekbar at world (0,-1,3), scale 0.01: local x -220.485..220.485
        /// spans world x -2.2..2.2 m) and MenuUI (downloads, play next) under it, so that a
        /// recentre turns them with the video; the details panel; the autoplay countdown that
        /// follows the head; the back button and the environment shown around flat videos.
        /// </summary>
        static void VideoScene()
        {
            CameraRig();
            Obj("Environment");
            RenderSettings.skybox = new Material("Skybox");   // the scene's lighting settings

            var go = Obj("VideoPlayerController");
            var vpc = go.AddComponent<VideoPlayerController>();
            var screen = Quad("LinearPlayer", go.transform);
            screen.transform.localPosition = new Vector3(0, 0, 3);
            screen.transform.localScale = new Vector3(3.2f, 1.8f, 1);
            vpc.linearPlayer = screen.gameObject;
            vpc.linearVideoMaterial = screen.sharedMaterial;
            vpc.dummyTex = Blank("dummy");
            vpc.VRVideoMaterials = new List<Material> { new Material("Skybox360Mono"), new Material("Skybox360LR"), new Material("Skybox360TB") };
            var buffering = Obj("BufferingCanvas", go.transform, new Vector3(0, 0, 2.5f));
            vpc.bufferingCanvas = buffering.AddComponent<Canvas>();
            Quad("Spinner", buffering.transform).gameObject.AddComponent<Spin>();
            vpc.internetConnectionLostTMP = Text("InternetConnectionLost", go.transform, "Internet connection lost");
            vpc.internetConnectionLostTMP.transform.localPosition = new Vector3(0, 0.4f, 2.5f);

            // Playback controls (always running: they read the taps) with their canvas of 0.01 m units.
            var pc = Obj("PlayerControls", go.transform).AddComponent<PlayerControls>();
            var canvas = Obj("ControlsCanvas", pc.transform, new Vector3(0, -1, 3));
            canvas.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            canvas.AddComponent<Canvas>();
            pc.ControlsCanvas = canvas;
            pc.PlayButton = Obj("PlayButton", canvas.transform, new Vector3(0, 40, 0));
            pc.PauseButton = Obj("PauseButton", canvas.transform, new Vector3(0, 40, 0));
            pc.Seekbar = Obj("Seekbar", canvas.transform);
            pc.Seekbar.AddComponent<RectTransform>();
            pc.ProgressBar = Obj("ProgressBar", pc.Seekbar.transform, new Vector3(-220.485f, 0, 0)).transform;
            Quad("Fill", pc.ProgressBar).transform.localScale = new Vector3(440.97f, 6, 1);
            pc.ElapsedText = Text("ElapsedText", canvas.transform, "00:00");
            pc.ElapsedText.transform.localPosition = new Vector3(-260, 0, 0);
            pc.DurationText = Text("DurationText", canvas.transform, "00:00");
            pc.DurationText.transform.localPosition = new Vector3(260, 0, 0);
            On(pc.PlayButton, EventTriggerType.PointerClick, () => pc.OnPlayClicked());
            On(pc.PauseButton, EventTriggerType.PointerClick, () => pc.OnPauseClicked());
            On(pc.Seekbar, EventTriggerType.PointerClick, () => pc.OnSeekbarClicked());
            vpc.mPlayerControls = pc;

            var menu = Obj("MenuUI", go.transform, new Vector3(0, -1.5f, 3));
            ContentManagementPanel(menu.transform).transform.localPosition = new Vector3(-0.6f, 0, 0);
            PlayNext(menu.transform).transform.localPosition = new Vector3(0.6f, 0, 0);

            // The details panel: title, description with the date, credits and, in 360, the thumbnail.
            var details = Obj("ContentDetailsParent");
            var container = Obj("Details", details.transform, new Vector3(-2.4f, 0, 2.4f));
            container.transform.localEulerAngles = new Vector3(0, -40, 0);
            var d = vpc.contentDetailObjects = new VideoPlayerController.ContentDetailObjects { container = container };
            vpc.fadeObjects = new VideoPlayerController.FadeObjects();
            vpc.fadeObjects.sidePanelMat = Quad("SidePanel", container.transform).sharedMaterial;
            vpc.fadeObjects.lineMat = Quad("Line", container.transform).sharedMaterial;
            Quad("Thumbnail", container.transform).transform.localPosition = new Vector3(0, 0.9f, 0);
            d.titleTMP = Text("Title", container.transform, "");
            d.descriptionTMP = Text("Description", container.transform, "");
            d.descriptionTMP.transform.localPosition = new Vector3(0, 0.2f, 0);
            d.creditsParent = Obj("Credits", container.transform, new Vector3(0, -0.4f, 0));
            vpc.creditsTmp = Text("CreditsText", d.creditsParent.transform, "");

            // The autoplay countdown: the up-next title, the fuses, the autoplay button and cancel.
            var follow = Obj("AutoplayFollowCamera");
            var afc = follow.AddComponent<AutoplayFollowCamera>();
            var auto = Obj("Autoplay", follow.transform).AddComponent<Autoplay>();
            auto.ui = Obj("UI", auto.transform, new Vector3(0, -0.4f, 2.5f));
            var button = Obj("AutoplayButton", auto.ui.transform);
            auto.upNextText = Text<TextMeshProUGUI>("UpNextText", button.transform, "");
            auto.fuses = new[] { Obj("FuseLeft", button.transform).AddComponent<Image>(), Obj("FuseRight", button.transform).AddComponent<Image>() };
            auto.autoPlayButtonBG = Obj("BG", button.transform).AddComponent<Image>();
            auto.autoPlayButtonBG.gameObject.SetActive(false);
            On(button, EventTriggerType.PointerEnter, () => auto.autoPlayHoverStart());
            On(button, EventTriggerType.PointerExit, () => auto.autoPlayHoverEnd());
            auto.cancelButton = Button("CancelButton", auto.ui.transform, "Cancel");
            auto.cancelButton.transform.localPosition = new Vector3(0, -0.3f, 0);
            afc.panels = new[] { button, auto.cancelButton.gameObject };
            pc.autoPlay = auto;

            Button("Back Button", null, "Back").transform.localPosition = new Vector3(0, -1.9f, 2.5f);
            Obj("VideoSceneController").AddComponent<VideoSceneController>();
        }
    }
}
