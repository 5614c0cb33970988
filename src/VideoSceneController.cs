/*
 * Hosts video playback: the caller stores the story and video ids statically through SetVideoData
 * before loading this scene, and the same call passes them on to VideoPlayerController. Leaving
 * the scene always runs cleanup first, then returns to startup for a deeplink, to the originating
 * story, or to the home scene. The hardware back button lets the player handle it before falling
 * back to that path.
 */
using UnityEngine;
using ControllerSelection;

public class VideoSceneController : BaseSceneController, BackButton.IOnButtonClick
{
    // Story id saved only to load story on 'Back Button' a story scene
    private static string _StoryId;
    // Video id used to load video in display/playback
    private static string _VideoId;

    // Use this for initialization
    void Start()
    {
        base.Start();

        // Turns back on the input controller that the startup scene switched off.
        FindObjectOfType<CameraInputSystem>().transform.Find("InputController").gameObject.SetActive(true);

        AnalyticsHelper.ScreenView(AnalyticsHelper.SCREEN_VIDEO);
        // For onBackButtonClick
        GameObject.Find("Back Button").GetComponent<BackButton>().SetOnClickListener(this);
        BaseSceneController.FadeIn();
    }

    void Update()
    {
        base.Update();
    }

    public static void SetVideoData(string StoryId, string VideoId, VideoPlayerController.MODE PlaybackMode)
    {
        // Save this the return back to previous story/home screen
        _StoryId = StoryId;
        _VideoId = VideoId;
        // The player needs the ids and mode before the video scene loads, so it receives them at
        // the same time as this class.
        VideoPlayerController.SetVideoData(_StoryId, _VideoId, PlaybackMode);
    }

    public void BackToStoryScene()
    {
        cleanup();
        // A deeplinked video is marked consumed and startup reopens, which then skips the deeplink
        // branch and loads home normally.
        if (!DeeplinkManager.instance.consumed)
        {
            DeeplinkManager.instance.consumed = true;
            OpenScene("StartupScene");
        } else if (_StoryId != null)
        {
            StorySceneController.SetStoryId(_StoryId);
            OpenScene("StoryScene");
        } else
        {
            OpenScene("HomeScene");
        }
    }

    public void cleanup()
    {
        // The furthest-watched value is multiplied by 100 before it is logged.
        AnalyticsHelper.VideoFurthestWatched(PlayerControls.instance.furthestWatched * 100f, _VideoId);

        OVRManager.cpuLevel = 2;
        // If we were running at lower eye resolution, reset the value
        if (DeviceUtil.IsOculusGo)
        {
            // Restores the eye texture scale used outside video playback on Oculus Go.
            UnityEngine.XR.XRSettings.eyeTextureResolutionScale = 1.40625f;
        }

        // Make pointer small
        OVRPointerVisualizer ovrpv = FindObjectOfType<OVRPointerVisualizer>();
        bool controllerAvailable = ovrpv.activeController != OVRInput.Controller.None;
        if (controllerAvailable)
        {
            ovrpv.GetComponent<LineRenderer>().startWidth = 0.01f;
            ovrpv.GetComponent<LineRenderer>().endWidth = 0f;
        }
        ovrpv.gazePointer.GetComponent<MeshRenderer>().enabled = true;

        VideoPlayerController.instance.release();
    }

    public void OnBackButtonCanvasPressed()
    {
        BackToStoryScene();
    }

    protected override void OnBackPressed()
    {
        // The player gets the first chance to handle back, and the press is logged whether or not
        // it was handled.
        bool handled = VideoPlayerController.instance.OnBackPressed();
        AnalyticsHelper.BackClicked(AnalyticsHelper.SCREEN_VIDEO);
        if (!handled)
        {
            BackToStoryScene();
        }
    }

    public void OnButtonClick()
    {
        this.OnBackButtonCanvasPressed();
    }
}
