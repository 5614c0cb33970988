/*
 * Plays a video on Android through a Java player that renders into a native media surface, shown
 * either on a 360 skybox or on a linear screen material. SetVideoData stores the video record and
 * mode in static fields. Awake then initialises the plugin and runs InstantiatePlayer, which
 * creates the surface, builds the Java player, sets its data source and plays, while Start fills
 * in the title, description, thumbnail and credits from that same record. Each frame Update moves
 * the surface's texture into the active material. The Java side calls back onPlayerStateChanged,
 * onVideoSizeChanged and onRenderedFirstFrame, and Play, Pause and seekTo keep a saved position
 * for ambisonic audio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using Firebase;
using TMPro;

public class VideoPlayerController : MonoBehaviour {
    /// <summary>
    /// Points at the last instance to run Awake.
    /// </summary>
    public static VideoPlayerController instance;
    [Serializable]
    public class ContentDetailObjects
    {
        public TextMeshPro titleTMP;
        public TextMeshPro descriptionTMP;
        public GameObject creditsParent;
        public GameObject container;
    }
    [Serializable]
    public class FadeObjects
    {
        public Material sidePanelMat;
        public Material lineMat;
        public List<TextMeshPro> tmps = new List<TextMeshPro>();
    }

    /// <summary>
    /// Static so that values set by SetVideoData before this component exists are seen by Awake,
    /// Start and InstantiatePlayer.
    /// </summary>
    public static string _StoryId;
    public static string _VideoId;
    public enum MODE { LINEAR, VR_360 };
    public static MODE _PlaybackMode = VideoPlayerController.MODE.VR_360;
    public Canvas bufferingCanvas;
    public TextMeshPro internetConnectionLostTMP;
    public PlayerControls mPlayerControls;
    public GameObject linearPlayer;
    public Material linearVideoMaterial;
    public Texture2D dummyTex;
    public List<Material> VRVideoMaterials;

    /// <summary>
    /// Video record loaded by SetVideoData; Start and InstantiatePlayer read it without null
    /// checks, so SetVideoData must run first.
    /// </summary>
    private static Firebase.Video v;
    private static bool isAmbisonic = false;
    private static bool isStreaming = false;
    private static bool isLocal = false;

    /// <summary>
    /// Initial surface size passed to the plugin in CreateSurface; replaced when onVideoSizeChanged
    /// reports a different size.
    /// </summary>
    private int textureWidth = 3840;
    private int textureHeight = 2160;
    /// <summary>
    /// Pending size from onVideoSizeChanged; ResizeTexture flags it and Update applies it on its
    /// next frame.
    /// </summary>
    private int ResizeTextureWidth;
    private int ResizeTextureHeight;
    private bool ResizeTexture = false;
    /// <summary>
    /// Starts true, so Update pulls surface frames from the first frame, before Play has been
    /// called.
    /// </summary>
    private bool Playing = true;

    /// <summary>
    /// Surface handle from the plugin, handed to the Java player in SetSurface.
    /// </summary>
    private IntPtr AndroidSurface;
    private AndroidJavaObject nativePlayer;
    private Texture2D nativeTexture;
    private List<GameObject> controllerObjects = new List<GameObject>();

    public TextMeshPro creditsTmp;
    public ContentDetailObjects contentDetailObjects;
    public FadeObjects fadeObjects;

    private static int _eventBase = 0;
    /// <summary>
    /// Setting this also pushes the base to the native plugin, so both sides use the same event
    /// ids.
    /// </summary>
    public static int eventBase
    {
        get { return _eventBase; }
        set { _eventBase = value; OVR_Media_Surface_SetEventBase(_eventBase); }
    }
    private enum MediaSurfaceEventType
    {
        Initialize,
        Shutdown,
        Update,
        Max_EventType
    };

    /// <summary>
    /// The plugin event id is the enum value plus the base: with base 0, Initialize is 0, Shutdown
    /// 1 and Update 2; with base 100, Update is 102.
    /// </summary>
    static void IssuePluginEvent(MediaSurfaceEventType eventType)
    {
        GL.IssuePluginEvent((int)eventType + eventBase);
    }

    [DllImport("OculusMediaSurface")]
    private static extern void OVR_Media_Surface_Init();
    [DllImport("OculusMediaSurface")]
    private static extern void OVR_Media_Surface_SetEventBase(int eventBase);
    [DllImport("OculusMediaSurface")]
    private static extern IntPtr OVR_Media_Surface_GetObject();
    [DllImport("OculusMediaSurface")]
    private static extern IntPtr OVR_Media_Surface_GetNativeTexture();
    [DllImport("OculusMediaSurface")]
    private static extern void OVR_Media_Surface_SetTextureParms(int texWidth, int texHeight);

    /// <summary>
    /// Initialises the plugin before InstantiatePlayer runs, since that coroutine asks it for a
    /// surface. Hiding the offline message here calls Play only if resumeVideoOnConnectionRestored
    /// is set, which it is not yet.
    /// </summary>
    private void Awake()
    {
        instance = this;

        OVR_Media_Surface_Init();
        IssuePluginEvent(MediaSurfaceEventType.Initialize);

        StartCoroutine(InstantiatePlayer());

        showNoInternetMessage(false);
    }

    /// <summary>
    /// Returns the side panel and line materials to full alpha as this object goes away.
    /// </summary>
    public void OnDestroy()
    {
        showFadeObjects(0.0f);
    }

    IEnumerator Start()
    {
        // Rich-text spacers placed between the description, date and credit blocks.
        string spacer = "<size=15.5><sprite=0></size>";
        string lineSpacerTop = "<size=14>\n\n</size>";
        string lineSpacerBottom = "<size=22>\n\n</size>";

        // The details panel shows from the start only in linear mode; in 360 mode Pause shows it.
        contentDetailObjects.container.SetActive(_PlaybackMode == MODE.LINEAR);

        ShortcutHelper.instance.registerShortcut(KeyCode.P, () => {
            contentDetailObjects.descriptionTMP.text = spacer + lineSpacerTop + "Placeholder description to test layout." + lineSpacerBottom + spacer + lineSpacerTop + "<size=50>12/7/2017</size>";
        }, "populate description");

        // The text fields join the fade list and start fully visible through a zero-length fade.
        fadeObjects.tmps.Add(contentDetailObjects.descriptionTMP);
        fadeObjects.tmps.Add(contentDetailObjects.titleTMP);
        showFadeObjects(0);

        // The controllers found here are the ones setControllerVisible toggles later.
        OVRTrackedRemote[] controllers = FindObjectsOfType<OVRTrackedRemote>();

        foreach (OVRTrackedRemote t in controllers) {
            controllerObjects.Add(t.gameObject);
        }

        if (_PlaybackMode == MODE.VR_360) {
            setControllerVisible(false);
        } else {
            // Linear mode removes the AutoplayFollowCamera component; this throws if no active
            // object with that name exists.
            Destroy(GameObject.Find("AutoplayFollowCamera").GetComponent<AutoplayFollowCamera>());
        }

        contentDetailObjects.titleTMP.text = v.title;
        float titleTy = _PlaybackMode == MODE.VR_360 ? 0.481f : 0.5391483f;
        contentDetailObjects.titleTMP.transform.localPosition = new Vector3(0, titleTy, 0);

        contentDetailObjects.descriptionTMP.text = spacer + lineSpacerTop + v.description + 
            lineSpacerBottom + spacer + lineSpacerTop + "<size=50>" + v.prod_date + "</size>";

        // The fitter sizes the description's height to its text, and the yield below gives it a
        // frame to do so before the height is read.
        ContentSizeFitter csf = contentDetailObjects.descriptionTMP.gameObject.AddComponent<ContentSizeFitter>();
        csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        yield return null;
        float textHeight = contentDetailObjects.descriptionTMP.GetComponent<RectTransform>().sizeDelta.y;
        GameObject thumb = contentDetailObjects.container.transform.Find("Thumbnail").gameObject;

        if (_PlaybackMode == MODE.VR_360)
        {
            string url = string.Empty;

            if (isLocal)
            {
                // Local content sits beside the persistent data folder: a path ending in /files
                // gives its parent plus /content/<video id>.
                string contentDir = Application.persistentDataPath.Remove(Application.persistentDataPath.LastIndexOf('/'));
                string localPath = contentDir + "/content/" + _VideoId;
                url = localPath + "/" + v.getThumbnail();
            }
            else
            {
                url = v.getThumbnail();
            }

            // The thumbnail loads asynchronously into the thumbnail's own material and is shown
            // only in 360 mode.
            StartCoroutine(ImageManager.instance.loadImage(url, new MaterialTarget(thumb.GetComponent<Renderer>().material)));
            thumb.SetActive(true);
        }
        else
        {
            thumb.SetActive(false);
        }

        // At most five credits are listed; with none, the credits panel is hidden.
        int numCredits = v.credits.Count <= 5 ? v.credits.Count : 5;
        if (numCredits == 0)
        {
            creditsTmp.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            creditsTmp.text = spacer + lineSpacerTop;

            for (int i = 0; i < numCredits; i++)
            {
                Credit c = v.credits[i];
                creditsTmp.text += c.position;

                // Names are uppercased and split on commas, one per line: "x, y" gives the lines X
                // and Y, with leading spaces trimmed.
                string[] names = c.name.ToUpper().Split(',');
                foreach (string n in names)
                {
                    creditsTmp.text += "\n" + n.TrimStart();
                }

                creditsTmp.text += lineSpacerBottom + spacer + lineSpacerTop;
            }

            // Credits join the fade list only once they have text.
            fadeObjects.tmps.Add(creditsTmp);
        }

        // Fades everything in; with the default time of 0 this happens at once.
        showFadeObjects();
    }
    /// <summary>
    /// Whether to resume when the offline message is hidden; recorded when the message is shown.
    /// </summary>
    bool resumeVideoOnConnectionRestored;
    /// <summary>
    /// Same rule for app pause, set in OnApplicationPause.
    /// </summary>
    public bool resumeVideoOnAppResume; 

    public void showNoInternetMessage(bool show)
    {
        internetConnectionLostTMP.gameObject.SetActive(show);

        if (show)
        {
            // Recorded before Pause, so a video that was playing resumes when the connection is back.
            resumeVideoOnConnectionRestored = IsPlaying();
            Pause();

            // Buffering stays visible while offline, because onPlayerStateChanged does not hide it
            // while the message is active.
            bufferingCanvas.gameObject.SetActive(true);

            PlayerControls.instance.rotateObjects();
        }
        else
        {
            if (resumeVideoOnConnectionRestored)
            {
                Play();
            }
        }
    }

    public void showFadeObjects(float time = 0.0f)
    {
        // Tweens from the side panel's current alpha up to 1 and applies the same value to the
        // line material and every text in the list; a time of 0 sets full alpha at once.
        LeanTween.value(gameObject, fadeObjects.sidePanelMat.GetFloat("_Alpha"), 1.0f, time).setOnUpdate((float val) =>
        {
            fadeObjects.sidePanelMat.SetFloat("_Alpha", val);
            fadeObjects.lineMat.SetFloat("_Alpha", val);

            foreach (TextMeshPro tmp in fadeObjects.tmps)
            {
                Color col = tmp.color;
                col.a = val;
                tmp.color = col;
            }
        });
    }

    public void fadeDelayed()
    {
        // Fades out from 1 to 0 over 0.3 seconds, whatever the current alpha is.
        LeanTween.value(gameObject, 1.0f, 0.0f, 0.3f).setOnUpdate((float val) =>
        {
            fadeObjects.sidePanelMat.SetFloat("_Alpha", val);
            fadeObjects.lineMat.SetFloat("_Alpha", val);

            foreach (TextMeshPro tmp in fadeObjects.tmps)
            {
                Color col = tmp.color;
                col.a = val;
                tmp.color = col;
            }
        });
    }

    void Update()
    {
        // Applies a size recorded by onVideoSizeChanged to both the plugin surface and the
        // texture, then clears the flag so the resize runs once.
        if (ResizeTexture)
        {
            ResizeTexture = false;
            textureHeight = ResizeTextureHeight;
            textureWidth = ResizeTextureWidth;
            OVR_Media_Surface_SetTextureParms(textureWidth, textureHeight);
            nativeTexture.Resize(textureWidth, textureHeight);
        }

        // Exceptions from the native calls are logged and the frame continues.
        try
        {
            if (Playing)
            {
                UpdateTexture();

                if (isAmbisonic)
                {
                    // Only ambisonic audio needs the head direction.
                    UpdateViewerAngles();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    void UpdateViewerAngles()
    {
        Vector3 angles = Camera.main.transform.eulerAngles;
        if (nativePlayer != null) {
            // Passes the y, x, z Euler angles in that order; skipped while no Java player exists
            // or after release.
            nativePlayer.Call("setViewerAngles", angles.y, angles.x, angles.z);
        }
    }

    void UpdateTexture()
    {
        // Gets the surface's current texture and asks the plugin to update it.
        IntPtr nativeTex = OVR_Media_Surface_GetNativeTexture();
        IssuePluginEvent(MediaSurfaceEventType.Update);

        // The first call wraps the dummy texture at the current size; later calls point that
        // wrapper at the plugin's texture.
        if (nativeTexture == null)
        {
            nativeTexture = Texture2D.CreateExternalTexture(
                textureWidth,
                textureHeight,
                TextureFormat.RGB24,
                false,
                false,
                dummyTex.GetNativeTexturePtr());
        }
        else
        {
            nativeTexture.UpdateExternalTexture(nativeTex);
        }

        if (_PlaybackMode == MODE.VR_360 && RenderSettings.skybox.mainTexture != nativeTexture)
        {
            RenderSettings.skybox.mainTexture = nativeTexture;
        }
        else if (linearVideoMaterial.mainTexture != nativeTexture)
        {
            linearVideoMaterial.mainTexture = nativeTexture;
        }
    }

    /// <summary>
    /// Must run before this component's scene loads, because Awake and Start read these statics.
    /// Downloaded videos are read from content.json in their local folder; others come from
    /// FirebaseManager.
    /// </summary>
    public static void SetVideoData(string StoryId, string VideoId, MODE PlaybackMode)
    {
        _StoryId = StoryId;
        _VideoId = VideoId;
        _PlaybackMode = PlaybackMode;

        isLocal = DownloadManager.instance.isContentDownloaded(VideoId);

        if (isLocal)
        {
            string contentDir = Application.persistentDataPath.Remove(Application.persistentDataPath.LastIndexOf('/')); 
            string localPath = contentDir + "/content/" + _VideoId;
            string contentPath = localPath + "/content.json";
            contentPath = "file://" + contentPath;
            WWW www = new WWW(contentPath);
            // Not a coroutine, so the local read is waited for here before its text is used.
            while (!www.isDone) { }
            v = JsonUtility.FromJson<Video>(www.text);
        }
        else
        {
            v = FirebaseManager.instance.getVideo(VideoId);
        }
    }

    public void resetFadeTimer()
    {
        // Cancelling first stops any running fade-out, so it cannot override this fade-in.
        LeanTween.cancel(gameObject);
        showFadeObjects(0.3f);
        if (_PlaybackMode == MODE.LINEAR)
        {
            // In linear mode each call restarts a 3-second countdown to fadeDelayed, so the
            // overlay hides 3 seconds after the last call.
            CancelInvoke("fadeDelayed");
            Invoke("fadeDelayed", 3);
        }
    }

    /// <summary>
    /// Waits one frame after hiding the linear player before touching the plugin. Order matters:
    /// the surface must exist before InitPlayer, InitPlayer sets isAmbisonic and nativePlayer,
    /// SetSurface needs both the surface and the player, and the data source is set before Play.
    /// </summary>
    IEnumerator InstantiatePlayer()
    {
        resetFadeTimer();

        linearPlayer.gameObject.SetActive(false);

        yield return null;

        CreateSurface();

        string path = GetVideoPath(v);

        InitPlayer(v, path);

        // InitPlayer has set the flag for this video.
        if (isAmbisonic)
        {
            OVRManager.cpuLevel = 3;

            if (DeviceUtil.IsOculusGo)
            {
                UnityEngine.XR.XRSettings.eyeTextureResolutionScale = 1.25f;
            }
        }

        SetSurface();

        SetDataSource(path);
        Play();
    }

    private void SetDataSource(string path)
    {
        // The buffering indicator shows up front only when isStreaming is set.
        bufferingCanvas.gameObject.SetActive(isStreaming);

        // The display format picks the skybox: "tb" uses material 2, "lr" material 1 and anything
        // else material 0, so VRVideoMaterials needs at least three entries.
        switch (v.getPreferredRepresentation().display_format)
        {
            case "tb":
                RenderSettings.skybox = VRVideoMaterials[2];
                break;
            case "lr":
                RenderSettings.skybox = VRVideoMaterials[1];
                break;
            default:
                RenderSettings.skybox = VRVideoMaterials[0];
                break;
        }

        nativePlayer.Call("setDataSource", path);
    }

    /// <summary>
    /// Downloaded content plays from the local file named by download_url; otherwise the DASH
    /// stream URL is used.
    /// </summary>
    private static string GetVideoPath(Video video)
    {
        string path = string.Empty;

        Representation rep = video.getPreferredRepresentation();

        if (isLocal) {
            string contentDir = Application.persistentDataPath.Remove(Application.persistentDataPath.LastIndexOf('/')); 
            string localPath = contentDir + "/content/" + _VideoId;
            path = localPath + "/" + rep.download_url;
        } else {
            path = rep.stream_url.dash;
        }

        return path;
    }

    private void CreateSurface()
    {
        // The plugin is given the texture size before it hands out its surface.
        OVR_Media_Surface_SetTextureParms(textureWidth, textureHeight);
        AndroidSurface = OVR_Media_Surface_GetObject();
    }

    private void InitPlayer(Video v, string path)
    {
        // The Java player is built with the current Android activity.
        nativePlayer = new AndroidJavaObject("com.twobigears.exoexample.NativePlayer", GetActivity());

        Representation rep = v.getPreferredRepresentation();
        // Any audio format other than stereo, compared case-insensitively, is treated as ambisonic
        // and drives head-angle updates. The flag is static, so each video sets it anew.
        isAmbisonic = false;
        if (rep.audio_format.ToUpper() != Strings.STEREO)
        {
            isAmbisonic = true;
        }

        //Check codec of file
        string codec = getAudioCodec(path);
        // init receives the raw audio format and the codec picked from the file extension.
        nativePlayer.Call("init", rep.audio_format, codec);

        // Controllers, playback controls, the details panel and the environment are shown only in
        // linear mode.
        setControllerVisible(_PlaybackMode == MODE.LINEAR);
        PlayerControls.instance.SetDisplayPlaybackControls(_PlaybackMode == MODE.LINEAR);
        contentDetailObjects.container.SetActive(_PlaybackMode == MODE.LINEAR);
        setEnvironmentVisible(_PlaybackMode == MODE.LINEAR);

        if (_PlaybackMode == MODE.VR_360)
        {
            // Clears to a solid color until onRenderedFirstFrame switches back to the skybox.
            Camera.main.clearFlags = CameraClearFlags.Color;
        }
    }

    private string getAudioCodec(string path)
    {
        // Only the extension counts: "clip.mp4" gives aac, while ".webm", ".mpd" or no extension
        // gives opus.
        string ext = Path.GetExtension(path);
        switch (ext)
        {
            case ".mp4":
                return "aac";
            default:
                return "opus";
        }
    }

    private void SetSurface()
    {
        // Raw JNI passes the plugin's surface pointer as a Java object argument to a method with
        // the signature void setSurface(android.view.Surface).
        IntPtr setSurfaceMethodId = AndroidJNI.GetMethodID(nativePlayer.GetRawClass(), "setSurface", "(Landroid/view/Surface;)V");
        jvalue[] jval = new jvalue[1];
        jval[0] = new jvalue();
        jval[0].l = AndroidSurface;
        AndroidJNI.CallVoidMethod(nativePlayer.GetRawObject(), setSurfaceMethodId, jval);
    }

    public AndroidJavaObject GetActivity()
    {
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        return UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
    }

    /// <summary>
    /// Returns true when back was consumed: in 360 mode with controls showing, back resumes
    /// playback. Otherwise the caller handles it.
    /// </summary>
    public bool OnBackPressed()
    {
        if (_PlaybackMode == MODE.VR_360)
        {
            if (PlayerControls.instance.GetDisplayPlaybackControls())
            {
                Play();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Called by Unity on pause and resume; the playing state is saved before Pause clears it.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            resumeVideoOnAppResume = IsPlaying();
            Pause();
        }
        else
        {
            if (resumeVideoOnAppResume)
            {
                Play();
            }
        }
    }

    /// <summary>
    /// Ignored while the offline message shows; showNoInternetMessage(false) hides the message
    /// before it calls Play. For ambisonic audio, playback resumes from the saved position.
    /// </summary>
    public void Play()
    {
        if (internetConnectionLostTMP.gameObject.activeSelf)
        {
            return;
        }

        if (isAmbisonic) {
            seekTo(pausePosition);
        }

        nativePlayer.Call("play");
        Playing = true;

        // In 360 mode, playing hides the controls, details and controllers, and Pause shows them
        // again.
        if (_PlaybackMode == MODE.VR_360)
        {
            PlayerControls.instance.SetDisplayPlaybackControls(false);
            contentDetailObjects.container.SetActive(false);
            setControllerVisible(false);
        }
    }
    /// <summary>
    /// Last position in ms, saved by Pause and seekTo and used only for ambisonic audio.
    /// </summary>
    public long pausePosition;
    public void Pause()
    {
        if (isAmbisonic) {
            pausePosition = getPosition();
        }

        nativePlayer.Call("pause");
        Playing = false;

        if (_PlaybackMode == MODE.VR_360)
        {
            PlayerControls.instance.SetDisplayPlaybackControls(true);
            contentDetailObjects.container.SetActive(true);
            setControllerVisible(true);
        }
    }

    /// <summary>
    /// After this nativePlayer is null, so Play, Pause, seekTo and the getters need a new player.
    /// The materials fall back to the dummy texture.
    /// </summary>
    public void release()
    {
        nativePlayer.Call("release");
        nativePlayer = null;
        nativeTexture = null;
        RenderSettings.skybox.mainTexture = dummyTex;
        linearVideoMaterial.mainTexture = dummyTex;
    }

    public void OnSeekbarClicked()
    {
        if (internetConnectionLostTMP.gameObject.activeSelf)
        {
            return;
        }

        Vector3 finalPosition = Vector3.zero;
        // The seek point is the pointer tip when a controller is active, otherwise the point where
        // the gaze raycast hits.
        ControllerSelection.OVRPointerVisualizer vis = FindObjectOfType<ControllerSelection.OVRPointerVisualizer>();
        if(vis.activeController != OVRInput.Controller.None)
        {
            finalPosition = vis.transform.GetChild(0).position;
        }
        else
        {
            RaycastHit hit;
            // If the raycast misses, hit.point stays at zero.
            Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit);
            finalPosition = hit.point;
        }

        Vector3 pos = mPlayerControls.Seekbar.transform.InverseTransformPoint(finalPosition);

        float scale = mPlayerControls.ProgressBar.transform.localScale.x;

        // Maps local x from -220.485..220.485 to 0..1: x = 0 gives 0.5, so a 600000 ms video seeks
        // to 300000 ms. Analytics get the old and new positions in seconds.
        float scrubPercent = (pos.x+220.485f)/440.97f;

        AnalyticsHelper.VideoSeek(getPosition()*0.001f, ((scrubPercent*getDuration())*0.001f), _VideoId);
        seekTo((long)(getDuration() * scrubPercent));
    }

    public void seekTo(long ms)
    {
        nativePlayer.Call("seekTo", ms);

        PlayerControls.instance.forceUpdate = true;
        // Tells autoplay the remaining time: seeking to 540000 ms in a 600000 ms video passes
        // 60000.
        PlayerControls.instance.autoPlay.onSeek(getDuration() - ms);

        // Re-reading the position keeps the ambisonic resume point in step with the seek.
        if (isAmbisonic) {
            pausePosition = getPosition();
        }        
    }

    /// <summary>
    /// Durations and positions are in milliseconds, as the callers' *0.001 conversions to seconds
    /// show.
    /// </summary>
    public long getDuration()
    {
        return nativePlayer.Call<long>("getDuration");
    }

    public long getPosition()
    {
        return nativePlayer.Call<long>("getPosition");
    }

    public float getProgress()
    {
        return nativePlayer.Call<float>("getProgress");
    }

    public void setControllerVisible(bool visible)
    {
        foreach (GameObject go in controllerObjects)
        {
            go.SetActive(visible);
        }
    }

    public void setEnvironmentVisible(bool visible)
    {
        // GameObject.Find only finds active objects, so this needs an active object named
        // Environment in the scene.
        GameObject.Find("Environment").SetActive(visible);
    }

    public bool IsPlaying()
    {
        return Playing;
    }

    public void onPlayerStateChanged(string state)
    {
        // State codes arrive from the Java player as strings; only buffering ("2") and ready ("3")
        // take any action.
        switch (state)
        {
            case "1": //IDLE:
                break;
            case "2": //BUFFERING:
                bufferingCanvas.gameObject.SetActive(true);
                AnalyticsHelper.VideoBuffering(_VideoId);
                break;
            case "3": //READY:
                // Ready leaves the buffering canvas up while the offline message shows.
                if (!internetConnectionLostTMP.gameObject.activeSelf)
                {
                    bufferingCanvas.gameObject.SetActive(false);
                }
                break;
            case "4": //ENDED:
                break;
            default:
                break;
        }
    }

    public void onVideoSizeChanged(string widthXHeight)
    {
        // Expects "<width>x<height>": "1920x1080" against the default 3840x2160 flags a resize to
        // 1920 by 1080 for Update, and a matching size does nothing. Malformed text makes
        // int.Parse throw.
        string[] dim = widthXHeight.Split('x');

        int width = int.Parse(dim[0]);
        int height = int.Parse(dim[1]);

        if (textureHeight != height || textureWidth != width)
        {
            ResizeTextureWidth = width;
            ResizeTextureHeight = height;
            ResizeTexture = true;
        }
    }

    public void onRenderedFirstFrame(string msg)
    {
        // Linear mode reveals the screen hidden in InstantiatePlayer; 360 mode restores the skybox
        // clear that InitPlayer replaced with a solid color.
        if (_PlaybackMode == MODE.LINEAR)
        {
            linearPlayer.SetActive(true);
        }
        else
        {
            Camera.main.clearFlags = CameraClearFlags.Skybox;
        }
    }
}
