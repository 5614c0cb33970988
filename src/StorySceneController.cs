/*
 * Shows one story: it looks up the collection whose id was stored statically by SetStoryId before
 * this scene loaded, sets its title and description, and builds one content panel per video,
 * gallery or image. Start creates the panels one at a time, waiting for each thumbnail to load,
 * then arranges them and fades the scene in. Clicking a panel logs analytics and opens the
 * matching video or gallery scene, passing the story id along so the next scene can return here.
 * Before leaving, the shared static indices record which item is current and which comes next in
 * the collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class StorySceneController : BaseSceneController, BackButton.IOnButtonClick
{
    //Static values to allow transfer between scenes
    private static string _StoryId;
    /// <summary>
    /// This member is not referenced by the shown code.
    /// </summary>
    public static string STORY_ID_LOCAL_CONTENT = "StorySceneController.LocalContent";
    public GameObject StoryTitle;
    public GameObject StorySubtitle;
    public GameObject contentPanelPrefab;
    public List<GameObject> panels;

    private Firebase.Collection collection;

    /// <summary>
    /// Both indices are static so they survive the scene change; SetNextContentVisualizer sets them
    /// and BackToHomeScene resets them to 0.
    /// </summary>
    public static int NextContentIndex;
    public static int CurrentContentIndex;

    /// <summary>
    /// The coroutine order matters: a pending delete is applied before the collection is read, and
    /// the panels are arranged only after every thumbnail coroutine has finished.
    /// </summary>
    public IEnumerator Start()
    {
        base.Start();

        // Must be set since it's also used by the video scene
        OVRTrackedRemote[] controllers = Resources.FindObjectsOfTypeAll<OVRTrackedRemote>();
        foreach (OVRTrackedRemote c in controllers)
        {
            c.gameObject.SetActive(true);
        }

        panels = new List<GameObject>();
        AnalyticsHelper.ScreenView(AnalyticsHelper.SCREEN_STORY);

        // Delay and cleanup to avoid showing deleted content
        if (Helpers.delayedDeleteContentId != null)
        {
            DownloadManager.instance.deleteDownload(Helpers.delayedDeleteContentId);
            Helpers.delayedDeleteContentId = null;
        }

        StoryTitle.SetActive(true);
        StorySubtitle.SetActive(true);

        collection = FirebaseManager.instance.getCollection(_StoryId);
        StoryTitle.GetComponent<TMP_Text>().SetText(collection.title);
        StorySubtitle.GetComponent<TMP_Text>().SetText(collection.description);
        foreach (Firebase.Content c in collection.content)
        {
            // Panels are created in collection order, and content of any other type gets no panel.
            switch(c.type)
            {
                case Strings.VIDEO:
                    yield return StartCoroutine(addVideoPanel(FirebaseManager.instance.getVideo(c.id)));
                    continue;
                case Strings.GALLERY:
                    yield return StartCoroutine(addGalleryPanel(FirebaseManager.instance.getGallery(c.id)));
                    continue;
                case Strings.IMAGE:
                    yield return StartCoroutine(addImagePanel(FirebaseManager.instance.getImage(c.id)));
                    continue;
                default:
                    continue;
            }
        }

        Helpers.arrangePanels(panels);
        GameObject.Find("Back Button").GetComponent<BackButton>().SetOnClickListener(this);

        BaseSceneController.FadeIn();

        // Has no effect if the music is already playing, for example when returning from another
        // story screen.
        SfxPlayer.instance.startBgm();
    }

    private IEnumerator addVideoPanel(Firebase.Video v)
    {
        GameObject panel;                               // Panel that contains panel content/details/etc

        panel = GameObject.Instantiate(contentPanelPrefab);
        panels.Add(panel);

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) => { AnalyticsHelper.ContentSelected(AnalyticsHelper.CONTENT_TYPE_VIDEO, v.id, v.title, StorySceneController._StoryId, StoryTitle.GetComponent<TMP_Text>().text); OpenVideo(v); });
        // The prefab's first child must carry an EventTrigger and a MeshRenderer, since the click
        // entry and the thumbnail both go there.
        panel.transform.GetChild(0).GetComponent<EventTrigger>().triggers.Add(entry);
        GameObject details = panel.transform.Find("ContentDetails").gameObject;

        // Unlike OpenVideo, this comparison does not lowercase the format, so only an exact match
        // gets the flat video icon.
        panel.GetComponent<ContentPanelController>().setContentType(v.getPreferredRepresentation().display_format == Strings.LINEAR ? ContentPanelController.ContentType.VIDEO : ContentPanelController.ContentType.VIDEO360);
        details.SetActive(false);

        // Reading material gives this renderer its own material instance, so each panel shows its
        // own thumbnail.
        yield return StartCoroutine(ImageManager.instance.loadImage(v.getThumbnail(), new MaterialTarget(panel.transform.GetChild(0).GetComponent<MeshRenderer>().material)));
    }

    private IEnumerator addGalleryPanel(Firebase.Gallery g)
    {
        GameObject panel;                               // Panel that contains panel content/details/etc

        panel = GameObject.Instantiate(contentPanelPrefab);
        panels.Add(panel);

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        // The title text is read when the panel is clicked, not when it is built.
        entry.callback.AddListener((eventData) => { AnalyticsHelper.ContentSelected(AnalyticsHelper.CONTENT_TYPE_GALLERY, g.id, g.title, StorySceneController._StoryId, StoryTitle.GetComponent<TMP_Text>().text); OpenPhotoGallery(g.id); });
        panel.transform.GetChild(0).GetComponent<EventTrigger>().triggers.Add(entry);
        GameObject details = panel.transform.Find("ContentDetails").gameObject;

        panel.GetComponent<ContentPanelController>().setContentType(ContentPanelController.ContentType.GALLERY);
        details.SetActive(false);

        yield return StartCoroutine(ImageManager.instance.loadImage(g.getThumbnail(), new MaterialTarget(panel.transform.GetChild(0).GetComponent<MeshRenderer>().material)));
    }

    private IEnumerator addImagePanel(Firebase.Image i)
    {
        GameObject panel;                               // Panel that contains panel content/details/etc

        panel = GameObject.Instantiate(contentPanelPrefab);
        panels.Add(panel);

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) => { AnalyticsHelper.ContentSelected(AnalyticsHelper.CONTENT_TYPE_IMAGE, i.id, i.title, StorySceneController._StoryId, StoryTitle.GetComponent<TMP_Text>().text); OpenImage(i.id); });
        panel.transform.GetChild(0).GetComponent<EventTrigger>().triggers.Add(entry);
        GameObject details = panel.transform.Find("ContentDetails").gameObject;

        // Flat images are the ones whose format equals the linear string, and every other format
        // is shown as 360.
        panel.GetComponent<ContentPanelController>().setContentType(i.display_format == Strings.LINEAR ? ContentPanelController.ContentType.IMAGE : ContentPanelController.ContentType.IMAGE360);
        details.SetActive(false);

        yield return StartCoroutine(ImageManager.instance.loadImage(i.getThumbnail(), new MaterialTarget(panel.transform.GetChild(0).GetComponent<MeshRenderer>().material)));

    }

    private void Update()
    {
        base.Update();

    }

    public static void SetStoryId(string id)
    {
        _StoryId = id;
    }

    /// <summary>
    /// Clears the shared indices so a later scene does not act on this story's position.
    /// </summary>
    public void BackToHomeScene()
    {
        CurrentContentIndex = 0;
        NextContentIndex = 0;
        OpenScene("HomeScene");
    }

    /*
     * Opens the image gallery scene and sets the id of the gallery to load. 
     */
    public void OpenPhotoGallery(string galleryId)
    {
        // Check if device has internet or video has been downloaded
        if (Helpers.hasInternet() || DownloadManager.instance.isContentDownloaded(galleryId))
        {
            // The download manager and the gallery scene both receive the story id, so leaving the
            // gallery can return to this story.
            DownloadManager.instance.setIds(StorySceneController._StoryId, galleryId);
            GallerySceneController.SetGalleryData(StorySceneController._StoryId, galleryId);
            SetNextContentVisualizer(galleryId);
            OpenScene("GalleryScene");
        } else
        {
            Destroy(FirebaseManager.instance.gameObject);
            OpenScene("StartupScene");
        }
        
    }

    public void OpenImage(string imageId)
    {
        // Check if device has internet or video has been downloaded
        if (Helpers.hasInternet() || DownloadManager.instance.isContentDownloaded(imageId))
        {
            DownloadManager.instance.setIds(StorySceneController._StoryId, imageId);
            GallerySceneController.SetImageData(StorySceneController._StoryId, imageId);
            SetNextContentVisualizer(imageId);
            OpenScene("GalleryScene");
        }
        else
        {
            Destroy(FirebaseManager.instance.gameObject);
            OpenScene("StartupScene");
        }

    }

    public void OpenVideo(Firebase.Video v)
    {
        // Check if device has internet or video has been downloaded
        if (Helpers.hasInternet() || DownloadManager.instance.isContentDownloaded(v.id))
        {
            DownloadManager.instance.setIds(StorySceneController._StoryId, v.id);
            Firebase.Representation rep = v.getPreferredRepresentation();
            VideoPlayerController.MODE PlaybackMode = rep.display_format.ToLower() == Strings.LINEAR ? VideoPlayerController.MODE.LINEAR : VideoPlayerController.MODE.VR_360;
            VideoSceneController.SetVideoData(StorySceneController._StoryId, v.id, PlaybackMode);
            AnalyticsHelper.VideoView(v.id, v.title, rep.display_format);
            SetNextContentVisualizer(v.id);
            OpenScene("VideoScene");
            // Music is faded out only when opening a video, so the gallery and image views keep it
            // playing.
            SfxPlayer.instance.stopBgm();
        } else
        {
            Destroy(FirebaseManager.instance.gameObject);
            OpenScene("StartupScene");
        }
    }

    /// <summary>
    /// For the content list a, b, c, passing b sets current to 1 and next to 2. Passing c, the last
    /// item, or an id not in the list sets next to -1 and leaves current unchanged. An empty list
    /// leaves both untouched.
    /// </summary>
    public void SetNextContentVisualizer(string currentContentId)
    {
        int contentIndex = 0;
        foreach (Firebase.Content c in collection.content)
        {
            
            if (currentContentId.Equals(c.id) && contentIndex < collection.content.Count - 1)
            {
                CurrentContentIndex = contentIndex;
                NextContentIndex = contentIndex + 1;
                break;
            }else
            {
                NextContentIndex = -1;
            }
            contentIndex++;
        }
    }
     
    /// <summary>
    /// After a half-second pause the object moves from the start pose to the goal pose over another
    /// half second. Rotation follows a slerp and position a straight line, both eased.
    /// </summary>
    private IEnumerator AnimateIncentive(Transform transform, Vector3 startPosition, Quaternion startRotation, Vector3 goalPosition, Quaternion goalRotation)
    {
        float elapsed = 0;
        Vector3 positionOffset = goalPosition - startPosition;

        // Special case: continue on with current position
        transform.SetParent(null, true);
        transform.localScale = new Vector3(1, 1, 1);
        yield return new WaitForSeconds(0.5f);

        // The curve runs over real time from now until half a second later, and evaluating past
        // the last key returns 1, which ends the loop.
        AnimationCurve anim = AnimationCurve.EaseInOut(Time.time, 0, Time.time + 0.5f, 1.0f);

        while (elapsed < 1)
        {
            elapsed = anim.Evaluate(Time.time);

            transform.rotation = Quaternion.Slerp(startRotation, goalRotation, elapsed);
            transform.position = startPosition + (positionOffset * elapsed);
            yield return null;
        }

    }

    protected override void OnBackPressed()
    {
        // The back press is logged before the scene changes.
        AnalyticsHelper.BackClicked(AnalyticsHelper.SCREEN_STORY);
        BackToHomeScene();
    }

    public void OnButtonClick()
    {
        this.BackToHomeScene();
    }
}
