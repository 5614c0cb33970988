/*
 * Shows an up-next countdown near the end of a video and then opens the next video of the current
 * story. Start reads the window start and the fuse length from the remote configuration and finds
 * the next video once. setTimeLeft and onSeek receive the remaining time in milliseconds. While
 * playback is inside the window, setTimeLeft fills the fuse images, and when they are almost full
 * it calls startNextVideo, which hides the UI and switches scenes through OpenVideo. The cancel
 * button is a BackButton whose listener is this component.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using ControllerSelection;

public class Autoplay : MonoBehaviour, BackButton.IOnButtonClick
{

    public GameObject ui;
    public TextMeshProUGUI upNextText;
    public Image[] fuses;
    public Image autoPlayButtonBG;
    public BackButton cancelButton;

    bool countdownRunning;
    bool triggerEnabled;

    private Firebase.Video next;

    /// <summary>
    /// Both values are seconds from the configuration: triggerTime is the remaining time at which
    /// the window opens, and duration is how long the fuse takes to fill.
    /// </summary>
    private float duration;
    private float triggerTime;

    public void showCountdown()
    {
        ui.SetActive(true);
        PlayerControls.instance.enablePointer(true);

    }

    public void hideCountdown()
    {
        ui.SetActive(false);
    }

    public bool isShowing()
    {
        return ui.activeSelf;
    }

    public void startNextVideo()
    {
        countdownRunning = false;

        hideCountdown();
        OpenVideo(next);
    }

    public void OpenVideo(Firebase.Video v)
    {
        VideoSceneController videoSceneController = FindObjectOfType(typeof(VideoSceneController)) as VideoSceneController;
        videoSceneController.cleanup();
        AnalyticsHelper.ContentSelected(AnalyticsHelper.CONTENT_TYPE_VIDEO,
            v.id, v.title, VideoPlayerController._StoryId, string.Empty);
        if (Helpers.hasInternet() || DownloadManager.instance.isContentDownloaded(v.id))
        {
            Firebase.Representation preferredRepresentation = v.getPreferredRepresentation();
            DownloadManager.instance.setIds(DownloadManager.instance.getCurrentStoryId(), v.id);
            // Any display format other than LINEAR, compared in lower case, opens as VR_360.
            VideoPlayerController.MODE mode =
                preferredRepresentation.display_format.ToLower() == Strings.LINEAR ?
                VideoPlayerController.MODE.LINEAR :
                VideoPlayerController.MODE.VR_360;

            VideoSceneController.SetVideoData(DownloadManager.instance.getCurrentStoryId(), v.id, mode);
            AnalyticsHelper.VideoView(v.id, v.title, preferredRepresentation.display_format);
            videoSceneController.OpenScene("VideoScene");
        }
        else
        {
            // When the device is offline and the video is not downloaded, the FirebaseManager
            // object is destroyed and the startup scene opens instead of the video.
            Destroy(FirebaseManager.instance.gameObject);
            videoSceneController.OpenScene("StartupScene");
        }
    }

    public void onSeek(float timeLeft)
    {
        // A seek to a point before the window re-enables the countdown. A seek into the window
        // turns the countdown off until a later seek lands outside it, because only Start and this
        // method set triggerEnabled.
        timeLeft /= 1000.0f;
        triggerEnabled = timeLeft >= triggerTime;
    }

    public void setTimeLeft(float timeLeft)
    {
        timeLeft /= 1000.0f;
        // countdownRunning is set only in the else branch, so the countdown can start only after
        // playback has been outside the window at least once.
        // Without a next video (autoplay switched off) the countdown never starts.
        if (timeLeft < triggerTime && triggerEnabled && next != null)
        {
            int intTimeLeft = Mathf.CeilToInt(timeLeft);

            upNextText.text = "Up next: \"" + next.title + "\"";

            if (!isShowing() && countdownRunning)
            {
                showCountdown();
            }

            foreach (Image fuse in fuses)
            {
                // With triggerTime 10 and duration 10, 4 s left gives (10 - 4) / 10 = 0.6. A
                // duration shorter than triggerTime fills the fuse before the video ends.
                fuse.fillAmount = (triggerTime - timeLeft) / duration;
            }

            // All fuses share one fill, so the first one stands for them all; in the example
            // above, 0.99 is reached at 0.1 s left.
            if (fuses[0].fillAmount >= 0.99f && countdownRunning)
            {
                startNextVideo();
            }
        }
        else
        {
            countdownRunning = true;


            if (isShowing())
            {
                hideCountdown();
            }
        }
    }

    private void Start()
    {
        // float.Parse throws FormatException on a non-numeric configuration value, which stops
        // Start before the UI and the next video are set up.
        duration = float.Parse(FirebaseManager.instance.contentList.configuration.autoplay.duration);
        triggerTime = float.Parse(FirebaseManager.instance.contentList.configuration.autoplay.start_time);
        triggerEnabled = true;

        ui = transform.GetChild(0).gameObject;
        hideCountdown();
        countdownRunning = false;

        getNextVideo();
        if (next == null)
        {
            enabled = false;
        }

        cancelButton.SetOnClickListener(this);

    }

    public void OnButtonClick()
    {
        // Clearing countdownRunning keeps the countdown hidden until setTimeLeft sees playback
        // outside the window again.
        countdownRunning = false;
        hideCountdown();
        PlayerControls.instance.enablePointer(false);
    }

    public void getNextVideo()
    {
        Firebase.Collection c = FirebaseManager.instance.getCollection(VideoPlayerController._StoryId);
        // A video opened without a story (deep link, Downloads) has no next video.
        if (c == null)
        {
            next = null;
            return;
        }
        int nextIndex = -1;

        for (int i = 0; i < c.content.Count; i++)
        {
            Firebase.Content content = c.content[i];
            if (content.id == VideoPlayerController._VideoId)
            {
                nextIndex = i;
                break;
            }
        }

        // Takes the first video after the current item and skips images and galleries. If the
        // current id is not found, nextIndex stays -1 and the scan starts at index 0.
        for (int i = nextIndex + 1; i < c.content.Count; i++)
        {
            Firebase.Content content = c.content[i];
            if (content.type == Strings.VIDEO)
            {
                next = FirebaseManager.instance.getVideo(content.id);
                return;
            }
        }

        next = null;
    }

    public void autoPlayHoverStart()
    {
        autoPlayButtonBG.gameObject.SetActive(true);
    }

    public void autoPlayHoverEnd()
    {
        autoPlayButtonBG.gameObject.SetActive(false);
    }

}
