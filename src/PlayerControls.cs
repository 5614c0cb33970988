/*
 * Drives the video playback overlay. Each frame it syncs the controls canvas and the play/pause
 * buttons with the shared VideoPlayerController, updates the progress bar and time labels, and
 * treats a left-mouse press as a tap. In linear mode, a tap off any control toggles playback. In
 * 360 mode, a tap on empty space re-centres the player in front of the viewer, toggles the overlay
 * and pauses or resumes. Showing or hiding the overlay also shows or hides the pointer.
 */
using UnityEngine;
using ControllerSelection;
using System;
using TMPro;

public class PlayerControls : MonoBehaviour
{
    public static PlayerControls instance;
    /// <summary>
    /// The largest progress value reached so far; Update only ever raises it.
    /// </summary>
    public float furthestWatched = 0f;

    private bool DisplayPlaybackControls = false;

    public GameObject ControlsCanvas;
    public GameObject PlayButton, PauseButton, Seekbar;
    public TextMeshPro ElapsedText, DurationText;
    public Transform ProgressBar;

    private GameObject MenuUI = null; //pass in OK button panel

    public Autoplay autoPlay;

    /// <summary>
    /// Set this to make the next Update refresh the progress display even while paused; Update
    /// clears it after that one refresh.
    /// </summary>
    public bool forceUpdate;

    private void Awake()
    {
        // The first instance to wake sets the shared reference; later instances leave it
        // unchanged.
        if (!instance)
            instance = this;
    }

    private void Start()
    {
        Seekbar.GetComponent<RectTransform>().sizeDelta = new Vector2(440.97f, 30f);
        ProgressBar.transform.localScale = new Vector3(0, 1, 1);

        SfxPlayer.setupSounds(PlayButton);
        SfxPlayer.setupSounds(PauseButton);
        SfxPlayer.setupSounds(Seekbar);

        // tapped() treats layer 5 as a control, so taps on these buttons are not read as taps on
        // empty space.
        PlayButton.layer = 5;
        PauseButton.layer = 5;
        Seekbar.layer = 5;

		// The overlay toggles this object together with the controls canvas, so a scene object
		// named MenuUI must exist before the controls are first shown or hidden.
		MenuUI = GameObject.Find("MenuUI");
    }

    private float previousOrientation;

    public void tapped()
    {
        OVRPointerVisualizer ps = FindObjectOfType<OVRPointerVisualizer>();
        RaycastHit hit;
        // With a tracked controller, the ray runs from the pointer line's first point toward its
        // second. Otherwise it follows the camera's forward direction.
        if (ps.activeController != OVRInput.Controller.None)
        {
            LineRenderer lineRend = ps.GetComponent<LineRenderer>();
            Vector3 direction = lineRend.GetPosition(1) - lineRend.GetPosition(0);
            Physics.Raycast(lineRend.GetPosition(0), direction, out hit);
        }
        else
        {
            Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit);
        }


        if (VideoPlayerController._PlaybackMode == VideoPlayerController.MODE.LINEAR)
        {//frenar el video
            VideoPlayerController.instance.resetFadeTimer(); //resetear el timer
            
            // Only taps that miss every collider, or that hit something outside layer 5, toggle
            // playback; taps on controls are left to their own handlers.
            if(hit.collider == null || hit.collider.gameObject.layer != 5)
            {
                if (VideoPlayerController.instance.IsPlaying())//pausar - reanudar
                {
                    VideoPlayerController.instance.Pause();
                }
                else
                {
                    VideoPlayerController.instance.Play();
                }
            }
        }

        if (hit.collider != null) // Cancel out if the raycast hits something (i.e., user is trying to click on a button)
        {
            return;
        }
        if (VideoPlayerController._PlaybackMode == VideoPlayerController.MODE.VR_360)
        {
            // With controls hidden, the view is always re-centred. With controls shown, it is
            // re-centred only when no content button is selected; otherwise the tap is ignored.
            if (!GetDisplayPlaybackControls())
            {
                rotateObjects();
            }
            else
            {
                ContentManagement cm = FindObjectOfType<ContentManagement>();
                if (cm != null && cm.buttonSelected)
                    return;
                
                rotateObjects();
            }

            AnalyticsHelper.PlaybackControlsVisibility(!GetDisplayPlaybackControls());

            // The overlay flips, except that it stays shown while the connection-lost message is
            // active.
            SetDisplayPlaybackControls(VideoPlayerController.instance.internetConnectionLostTMP.gameObject.activeSelf || !GetDisplayPlaybackControls());
            VideoPlayerController.instance.setControllerVisible(GetDisplayPlaybackControls());

            if (VideoPlayerController.instance.IsPlaying())
            {
                VideoPlayerController.instance.Pause();
            }
            else
            {
                VideoPlayerController.instance.Play();
            }
        }
    }

    public void rotateObjects()
    {
        // Both objects turn about the world origin by the yaw change since the last call, and
        // previousOrientation starts at zero. For example, with previousOrientation at 30 and a
        // camera yaw of 120, they turn 90 degrees and end up in front of where the user now looks.
        GameObject.Find("VideoPlayerController").transform.RotateAround(Vector3.zero, Vector3.up, Camera.main.transform.eulerAngles.y - previousOrientation);
        GameObject.Find("ContentDetailsParent").transform.RotateAround(Vector3.zero, Vector3.up, Camera.main.transform.eulerAngles.y - previousOrientation);
        previousOrientation = Camera.main.transform.eulerAngles.y;
    }

    private void Update()
    {

        UpdateDisplayState();
        if (Input.GetKeyDown(KeyCode.Mouse0)) tapped();
        if(DisplayPlaybackControls)
        {
            UpdatePlayPauseButtonState();
        }
    
        try
        {
            if (VideoPlayerController.instance.IsPlaying() || forceUpdate)
            {
                forceUpdate = false;
                float progress = VideoPlayerController.instance.getProgress();
                ProgressBar.transform.localScale = new Vector3(progress, 1, 1);
                // Progress scales the bar along x, where 1 means full, as set when playback ends
                // below.
                furthestWatched = Mathf.Max(furthestWatched, progress);

                float duration = VideoPlayerController.instance.getDuration();
                float position = VideoPlayerController.instance.getPosition();

                autoPlay.setTimeLeft(duration - position);
                // Duration and position are read as milliseconds, so a duration of 125000 formats
                // as 02:05.
                TimeSpan durationTimePlayLeft = TimeSpan.FromMilliseconds(duration);
                DurationText.text = string.Format("{0:D2}:{1:D2}", durationTimePlayLeft.Minutes, durationTimePlayLeft.Seconds);
                TimeSpan positionTimePlayLeft = TimeSpan.FromMilliseconds(position);
                ElapsedText.text = string.Format("{0:D2}:{1:D2}", positionTimePlayLeft.Minutes, positionTimePlayLeft.Seconds);
                // At or past the end, the elapsed label and the bar are pinned to full and
                // playback pauses.
                if (position >= duration)
                {
                    ElapsedText.text = string.Format("{0:D2}:{1:D2}", durationTimePlayLeft.Minutes, durationTimePlayLeft.Seconds);
                    ProgressBar.transform.localScale = new Vector3(1, 1, 1);
                    VideoPlayerController.instance.Pause();
                }
            }
        }
        catch (Exception) { }

    }

    private void UpdateDisplayState()
    {
        // The canvas and menu are switched only when their state differs from
        // DisplayPlaybackControls, so calling this every frame costs little.
        if (DisplayPlaybackControls && !ControlsCanvas.activeInHierarchy)
        {
            ControlsCanvas.SetActive(true);
            MenuUI.SetActive(true);
        }
        else if (!DisplayPlaybackControls && ControlsCanvas.activeInHierarchy)
        {
            ControlsCanvas.SetActive(false);
            MenuUI.SetActive(false);
        }
    }

    private void UpdatePlayPauseButtonState()
    {
        if (VideoPlayerController.instance.IsPlaying())
        {
            // SetActive runs only when the buttons disagree with the playback state: Pause should
            // show while playing, and Play while paused.
            if (!PauseButton.activeInHierarchy || PlayButton.activeInHierarchy)
            {
                PlayButton.SetActive(false);
                PauseButton.SetActive(true);
            }
        }
        else if (!VideoPlayerController.instance.IsPlaying())
        {
            if (PauseButton.activeInHierarchy || !PlayButton.activeInHierarchy)
            {
                PlayButton.SetActive(true);
                PauseButton.SetActive(false);
            }
        }
    }

    public void SetDisplayPlaybackControls(bool Display)
    {
        DisplayPlaybackControls = Display;
        enablePointer(Display);
        UpdateDisplayState();
    }

    public void enablePointer(bool enabled)
    {
        OVRPointerVisualizer ps = FindObjectOfType<OVRPointerVisualizer>();
        // Showing the pointer widens the controller line only while a controller is tracked, but
        // it always turns on the gaze dot.
        if (enabled)
        {
            bool controllerIsTracking = ps.activeController != OVRInput.Controller.None;
            if (controllerIsTracking)
            {
                ps.GetComponent<LineRenderer>().startWidth = .01f;
                ps.GetComponent<LineRenderer>().endWidth = .0f;
            }
            ps.gazePointer.GetComponent<MeshRenderer>().enabled = enabled;

        }
        else
        {
            // The pointer is hidden only in 360 mode while autoplay is not showing; in every other
            // case it stays as it is.
            if(VideoPlayerController._PlaybackMode == VideoPlayerController.MODE.VR_360 && !autoPlay.isShowing())
            {
                ps.GetComponent<LineRenderer>().startWidth = .0f;
                ps.GetComponent<LineRenderer>().endWidth = .0f;
                ps.gazePointer.GetComponent<MeshRenderer>().enabled = enabled;
            }
        }
    }

    public bool GetDisplayPlaybackControls()
    {
        return DisplayPlaybackControls;
    }

    public void OnPlayClicked()
    {
        AnalyticsHelper.VideoPlayClicked();
        VideoPlayerController.instance.Play();
    }

    public void OnPauseClicked()
    {
        AnalyticsHelper.VideoPauseClicked();
        VideoPlayerController.instance.Pause();
    }

    public void OnSeekbarClicked()
    {
        VideoPlayerController.instance.OnSeekbarClicked();
    }
}
