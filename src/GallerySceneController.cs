/*
 * Shows either one image or a whole gallery, chosen by static ids that SetGalleryData or
 * SetImageData stores before the scene opens. Start looks up the scene objects and wires the click
 * triggers and the back button. It then fills the images list, reading local JSON files when the
 * content is downloaded and asking FirebaseManager otherwise. OpenImage is the one path that shows
 * an index: it picks the skybox or the flat panel from the display format, sets the title and
 * loads the neighbours into the side panels. Clicks, pager indicators and touchpad swipes all
 * reach OpenImage, and the swipe flag keeps a swipe from also counting as a click.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class GallerySceneController : BaseSceneController, GalleryPager.IOnIndicatorSelected, BackButton.IOnButtonClick
{
    //For GalleryPanel
    private const int NEXT = 1;
    private const int PREVIOUS = 0;

    /// <summary>
    /// Static, so these values outlive the scene that calls the setters; _StoryId decides where
    /// back leads, and null sends the user to HomeScene.
    /// </summary>
    private static string _StoryId;
    private static string _GalleryId;
    private static string _ImageId;
    private static string ContentTitle;

    private GameObject ImageMain;
    private GameObject ImageLeft;
    private GameObject ImageRight;

    private GameObject ArrowLeft;
    private GameObject ArrowRight;
    private Material MaterialMain;
    private Material MaterialLeft;
    private Material MaterialRight;

    public Material linearSkybox;
    public Material monoSkybox;
    public Material tbSkybox;
    public Material sbsSkybox;

    GameObject environment;

    /// <summary>
    /// Image records in display order; curIndex indexes this list, and its Count bounds the next
    /// and previous moves.
    /// </summary>
    private List<Firebase.Image> images = new List<Firebase.Image>();
    private TMP_Text Title;
    private int curIndex;

    /// <summary>
    /// Set by the touchpad handler and cleared either by ProcessPanelClick, which swallows one
    /// click, or by ClearSwipe two frames later.
    /// </summary>
    private bool swipe;
    private bool isLocal;

	// Use this for initialization
    IEnumerator Start () {

        // Start returns IEnumerator, so Unity runs it as a coroutine and the fade-in and music
        // below wait until the content has loaded.
        base.Start();

        //Enable input system
        CameraInputSystem cameraInputSystem = FindObjectOfType<CameraInputSystem>();
        var inputController = cameraInputSystem.transform.Find("InputController").gameObject;
        inputController.SetActive(true);

        AnalyticsHelper.ScreenView(AnalyticsHelper.SCREEN_GALLERY);
        
        environment = GameObject.Find("Environment");
        // The 360 formats draw through RenderSettings.skybox, which shows only while the camera
        // clears to the skybox.
        Camera.main.clearFlags = CameraClearFlags.Skybox;

        ImageMain = GameObject.Find("ImageMain");
        ImageLeft = GameObject.Find("ImageLeft");
        ImageRight = GameObject.Find("ImageRight");
        ArrowLeft = GameObject.Find("ArrowLeft");
        ArrowRight = GameObject.Find("ArrowRight");

        SfxPlayer.setupSounds(ImageMain);
        SfxPlayer.setupSounds(ImageLeft);
        SfxPlayer.setupSounds(ImageRight);
        SfxPlayer.setupSounds(ArrowLeft);
        SfxPlayer.setupSounds(ArrowRight);

        setupClickListeners(ImageMain, ImageLeft, ImageRight, ArrowRight, ArrowLeft);

        // Renderer.material gives each panel its own material instance, so a texture loaded into
        // one panel does not appear on the others.
        MaterialMain = ImageMain.GetComponent<Renderer>().material;
        MaterialLeft = ImageLeft.GetComponent<Renderer>().material;
        MaterialRight = ImageRight.GetComponent<Renderer>().material;

        Title = GameObject.Find("Title").GetComponentInChildren<TMP_Text>();

        GameObject.Find("Back Button").GetComponent<BackButton>().SetOnClickListener(this);

        // The setters null the other id, so at most one branch runs; if neither id is set, nothing
        // loads but the scene still fades in.
        if (_ImageId != null)
        {
            isLocal = DownloadManager.instance.isContentDownloaded(_ImageId);
            yield return StartCoroutine(DisplayImage(_ImageId));
        }
        else if (_GalleryId != null)
        {
            isLocal = DownloadManager.instance.isContentDownloaded(_GalleryId);
            yield return StartCoroutine(DisplayGallery(_GalleryId));
        }

        FadeIn();

        SfxPlayer.instance.startBgm();

        // The touchpad is subscribed only after loading, so swipes made during loading are not
        // received.
        OVRTouchpad.Create();
        // The handler is removed on every back path, so the static event holds no destroyed scene.
        OVRTouchpad.TouchHandler += OculusTouchpadHandler;
    }

    private void setupClickListeners(GameObject imageMain, GameObject imageLeft, GameObject imageRight, GameObject arrowRight, GameObject arrowLeft)
    {
        // Each object gets its own EventTrigger with one PointerClick entry. Every entry reports
        // the gallery id, or the image id when no gallery is open, together with ContentTitle.
        EventTrigger trigger = imageMain.AddComponent<EventTrigger>();
        imageMain.layer = 5;
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) => 
        {
            AnalyticsHelper.GalleryNavigation("IMAGE_MAIN", _GalleryId == null ? _ImageId : _GalleryId, ContentTitle);
            StartCoroutine(ProcessPanelClick(NEXT));
        });
        trigger.triggers.Add(entry);

        trigger = imageRight.AddComponent<EventTrigger>();
        imageRight.layer = 5;
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) =>
        {
            AnalyticsHelper.GalleryNavigation("IMAGE_RIGHT", _GalleryId == null ? _ImageId : _GalleryId, ContentTitle);
            StartCoroutine(ProcessPanelClick(NEXT));
        });
        trigger.triggers.Add(entry);

        trigger = imageLeft.AddComponent<EventTrigger>();
        imageLeft.layer = 5;
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) =>
        {
            AnalyticsHelper.GalleryNavigation("IMAGE_LEFT", _GalleryId == null ? _ImageId : _GalleryId, ContentTitle);
            StartCoroutine(ProcessPanelClick(PREVIOUS));
        });
        trigger.triggers.Add(entry);

        trigger = arrowRight.AddComponent<EventTrigger>();
        arrowRight.layer = 5;
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        // The right arrow moves to the next image and the left arrow to the previous one, as the
        // side panels do, but each arrow reports the other's name to analytics.
        entry.callback.AddListener((eventData) =>
        {
            AnalyticsHelper.GalleryNavigation("ARROW_LEFT", _GalleryId == null ? _ImageId : _GalleryId, ContentTitle);
            StartCoroutine(ProcessPanelClick(NEXT));
        });
        trigger.triggers.Add(entry);

        trigger = arrowLeft.AddComponent<EventTrigger>();
        arrowLeft.layer = 5;
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) =>
        {
            AnalyticsHelper.GalleryNavigation("ARROW_RIGHT", _GalleryId == null ? _ImageId : _GalleryId, ContentTitle);
            StartCoroutine(ProcessPanelClick(PREVIOUS));
        });
        trigger.triggers.Add(entry);
    }

    //Handles a panel click unless it came from a swipe
    private IEnumerator ProcessPanelClick(int direction)
    {
        // Waiting one frame lets a touchpad swipe in the same gesture set swipe first. For
        // example, a right swipe calls NextImage at once; the click that follows then finds swipe
        // true, clears it and does not move a second time.
        yield return null;

        if (swipe)
        {
            swipe = false;
        }
        else if (direction == NEXT)
        {
            NextImage();
        }
        else
        {
            PreviousImage();
        }
    }

    //Function to transition to previous image
    private void PreviousImage()
    {
        // At index 0 this gives -1, so the first image has no previous move.
        int index = curIndex - 1;
        if (index > -1)
        {
            StartCoroutine(OpenImage(index));
        }
    }

    //for transition to next image
    private void NextImage()
    {
        // On the last index nothing happens: with 3 images and curIndex 2, 2 equals 3 - 1.
        if (curIndex != (images.Count - 1))
        {
            int newIndex = curIndex + 1;
            StartCoroutine(OpenImage(newIndex));
        }
    }

    //Set up images in Gallery and all its details
    IEnumerator DisplayGallery(string galleryId)
    {
        Firebase.Gallery gallery = null;
        if (isLocal)
        {
            // The content folder sits beside the last segment of persistentDataPath. For example,
            // "/a/b/files" becomes "/a/b/content/" plus the gallery id.
            string contentPath = Application.persistentDataPath.Remove(Application.persistentDataPath.LastIndexOf('/')) + "/content/" + galleryId;
            string jsonPath = contentPath + "/content.json";
            jsonPath = "file://" + jsonPath;
            WWW www = new WWW(jsonPath);
            yield return www;

            gallery = JsonUtility.FromJson<Firebase.Gallery>(www.text);
            // Each image record is read in turn, in the gallery's listed order, so positions in
            // images match gallery.images.
            foreach (string imageId in gallery.images)
            {
                string json = contentPath + "/" + imageId + "/content.json";
                json = "file://" + json;
                WWW jsonWWW = new WWW(json);
                yield return jsonWWW;

                Firebase.Image img = JsonUtility.FromJson<Firebase.Image>(jsonWWW.text);
                // The stored image URL is relative to the image's own folder and becomes a full
                // local path here.
                img.setImageUrl(contentPath + "/" + imageId + "/" + img.getImageUrl());
                images.Add(img);
            }
        }
        else
        {
            // The remote branch reads the records from FirebaseManager directly, without yielding.
            gallery = FirebaseManager.instance.getGallery(galleryId);
            foreach (string imageId in gallery.images)
            {
                Firebase.Image img = FirebaseManager.instance.getImage(imageId);
                images.Add(img);
            }
        }
        ContentTitle = gallery.title;
        // Only galleries set up pager indicators; a single image has none, and OpenImage skips the
        // pager when no gallery id is set.
        FindObjectOfType<GalleryPager>().SetupIndicators(images.Count, this);
        yield return StartCoroutine(OpenImage(0));
    }   

    IEnumerator DisplayImage(string imageId)
    {
        // A single image has no neighbours, so the side panels and arrows start hidden.
        ImageLeft.SetActive(false);
        ImageRight.SetActive(false);
        ArrowLeft.SetActive(false);
        ArrowRight.SetActive(false);

        Firebase.Image img = null;
        if (isLocal)
        {
            string contentPath = Application.persistentDataPath.Remove(Application.persistentDataPath.LastIndexOf('/')) + "/content/" + imageId;
            string jsonPath = contentPath + "/content.json";
            jsonPath = "file://" + jsonPath;
            WWW www = new WWW(jsonPath);
            yield return www;
            img = JsonUtility.FromJson<Firebase.Image>(www.text);
            // contentPath already ends in imageId; the image file lies beside content.json.
            img.setImageUrl(contentPath + "/" + img.getImageUrl());
            images.Add(img);
        }
        else
        {
            img = FirebaseManager.instance.getImage(imageId);
            images.Add(img);
        }
        ContentTitle = img.title;
        yield return StartCoroutine(OpenImage(0));
    }

    IEnumerator setup360Image(int index)
    {
        // Every panel and the environment are hidden, and the picture is loaded into
        // RenderSettings.skybox. OpenImage must assign the right skybox material before calling
        // this.
        ImageMain.SetActive(false);
        ImageLeft.SetActive(false);
        ImageRight.SetActive(false);
        environment.SetActive(false);
        ArrowLeft.SetActive(false);
        ArrowRight.SetActive(false);

        yield return StartCoroutine(LoadImage(index, ImageMain, RenderSettings.skybox));
    }

    IEnumerator setupLinearImage(int index)
    {
        ImageMain.SetActive(true);
        ImageLeft.SetActive(true);
        ImageRight.SetActive(true);
        environment.SetActive(true);
        ArrowLeft.SetActive(true);
        ArrowRight.SetActive(true);
        // A flat image puts the fixed linear backdrop back in the skybox and loads the picture
        // onto the main panel's material.
        RenderSettings.skybox = linearSkybox;

        yield return StartCoroutine(LoadImage(index, ImageMain, MaterialMain));
    }

    //to open the image at the given index
    IEnumerator OpenImage(int index)
    {
        Firebase.Image image = images[index];
        // curIndex changes before any loading, so a move made while loading counts from the new
        // index.
        curIndex = index;
        if (_GalleryId != null)
        {
            FindObjectOfType<GalleryPager>().setCurrentIndex(index);
        }

        // The format is lowercased before matching, and any value not listed here, including an
        // unknown one, is shown as a flat panel.
        switch (image.display_format.ToLower())
        {
            case Strings.MONO:
                RenderSettings.skybox = monoSkybox;
                yield return StartCoroutine(setup360Image(index));
                break;
            case "sbs":
                RenderSettings.skybox = sbsSkybox;
                yield return StartCoroutine(setup360Image(index));
                break;
            case "tb":
                RenderSettings.skybox = tbSkybox;
                yield return StartCoroutine(setup360Image(index));
                break;
            default:
                yield return StartCoroutine(setupLinearImage(index));
                break;
        }

        Title.SetText(image.title);

        // The neighbours load after the main image. Because these lines run after setup360Image,
        // the side panels and arrows come back for a 360 image that has neighbours, while the main
        // panel and the environment stay hidden.
        if (index - 1 > -1)
        {
            ImageLeft.SetActive(true);
            ArrowLeft.SetActive(true);
            yield return StartCoroutine(LoadImage(index - 1, ImageLeft, MaterialLeft));
        }
        else
        {
            ImageLeft.SetActive(false);
            ArrowLeft.SetActive(false);
        }

        if (index + 1 < images.Count)
        {
            ImageRight.SetActive(true);
            ArrowRight.SetActive(true);
            yield return StartCoroutine(LoadImage(index + 1, ImageRight, MaterialRight));
        }
        else
        {
            ImageRight.SetActive(false);
            ArrowRight.SetActive(false);
        }
    }

    IEnumerator LoadImage(int index, GameObject imagePanel, Material material)
    {
        // The coroutine waits until ImageManager has loaded the URL into the GalleryImageTarget
        // that wraps this panel and material.
        yield return StartCoroutine(ImageManager.instance.loadImage(images[index].getImageUrl(), new GalleryImageTarget(imagePanel, material)));
    }

	// Update is called once per frame
	void Update () {
        base.Update();
	}

    //Receives galleryId when transitioning from Story or Mainscene and pass it to displayGallery

    //For storysceneController
    public static void SetGalleryData(string StoryId, string GalleryId)
    {
        // Clearing _ImageId makes Start take the gallery branch.
        _StoryId = StoryId;
        _GalleryId = GalleryId;
        _ImageId = null;
    }

    //Single image data
    public static void SetImageData(string StoryId, string ImageId)
    {
        // Clearing _GalleryId makes Start take the single-image branch and makes analytics report
        // the image id.
        _StoryId = StoryId;
        _GalleryId = null;
        _ImageId= ImageId;
    }

    //Function to open gallery and make it interactable after transition
    public static void FadeIn()
    {
        BaseSceneController.FadeIn();
    }


    private void BackToStoryScene()
    {
        OVRTouchpad.TouchHandler -= OculusTouchpadHandler;
        StorySceneController.SetStoryId(_StoryId);
        OpenScene("StoryScene");
    }

    private void BackToMainScene()
    {
        OVRTouchpad.TouchHandler -= OculusTouchpadHandler;
        OpenScene("HomeScene");
    }

    protected override void OnBackPressed()
    {
        AnalyticsHelper.BackClicked(AnalyticsHelper.SCREEN_GALLERY);
        // An unconsumed deeplink is marked consumed and leads back to StartupScene; after that,
        // back goes to the story when a story id exists and to the home scene otherwise.
        if (!DeeplinkManager.instance.consumed)
        {
            DeeplinkManager.instance.consumed = true;
            OVRTouchpad.TouchHandler -= OculusTouchpadHandler;
            OpenScene("StartupScene");
        }
        else
        {
            if (_StoryId == null)
            {
                this.BackToMainScene();
            }
            else
            {
                this.BackToStoryScene();
            }
        }
    }

    public void OnIndicatorSelected(int index)
    {
        // Pager indicators jump straight to the chosen index, without analytics and without
        // checking the swipe flag.
        StartCoroutine(OpenImage(index));
    }

    public void OnButtonClick()
    {
        OnBackPressed();
    }

    private void OculusTouchpadHandler(object sender, System.EventArgs e)
    {
        // Only left and right touch types act; every other touch type is ignored.
        var evt = (OVRTouchpad.TouchArgs)e;
        if (evt.TouchType == OVRTouchpad.TouchEvent.Left)
        {
            swipe = true;
            PreviousImage();
            StartCoroutine(ClearSwipe());
        }
        else if (evt.TouchType == OVRTouchpad.TouchEvent.Right)
        {
            swipe = true;
            NextImage();
            StartCoroutine(ClearSwipe());
        }
    }

    private IEnumerator ClearSwipe()
    {
        // Two frames outlast the one-frame wait in ProcessPanelClick, so a click from the same
        // gesture still sees the flag; clearing it afterwards keeps a swipe with no click from
        // swallowing a later real click.
        yield return null;
        yield return null;
        swipe = false;
    }
}
