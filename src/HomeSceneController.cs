/*
 * Runs the home menu, where two tabs take turns filling one shared list of panels, storyPanels.
 * The Stories tab builds curved story panels from FirebaseManager's live collections. The
 * Downloads tab builds flat content panels from finished download folders on disk and from queued
 * downloads. Helpers.viewingTab records the current tab, and a running tab coroutine checks it
 * after each yield to notice that the other tab has taken the list and to stop. On the Stories
 * tab, swipes and looks at edge panels rotate one parent object, while pivot tracks the centre
 * panel and setFadeState fades and enables the panels around it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Firebase;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using Application = UnityEngine.Application;
using MeshRenderer = UnityEngine.MeshRenderer;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class HomeSceneController : BaseSceneController, BackButton.IOnButtonClick
{
    /// <summary>
    /// Direction of the rotation tween that is running. NONE means no scroll is in progress, and
    /// both scroll methods refuse to start a new one until the tween's completion callback sets it
    /// back to NONE.
    /// </summary>
    public enum ScrollMode
    {
        LEFT,
        RIGHT,
        NONE
    };

    public GameObject storyPanelPrefab;
    public GameObject contentPanelPrefab;
    public GameObject noLocalContentMessage;
    public GameObject noInternetMessage;
    public BackButton retryButton;
    public GameObject downloadOnlyOnWifiCanvas;
    public GameObject downloadOverlayPrefab;

    /// <summary>
    /// Scroll fades and the rotation tween both last 1.25 seconds, so the fades and the rotation
    /// finish together.
    /// </summary>
    private float fadeTime = 1.25f;
    private float rotateTime = 1.25f;

    public ScrollMode scrollMode = ScrollMode.NONE;

    /// <summary>
    /// Shared by both tabs. Each tab destroys and clears it before rebuilding, so a coroutine of
    /// the tab that was left must not touch it after a yield without checking viewingTab first.
    /// </summary>
    public List<GameObject> storyPanels;
    /// <summary>
    /// pivot is the order of the centre panel of the five shown, so pivot 2 shows orders 0 to 4.
    /// maxScroll caps how many panels one swipe moves.
    /// </summary>
    private int pivot = 2, maxScroll = 5;

    private TabButton btnStories, btnLocal;
    private SettingsController settings;
    private GameObject downloadedSpinner;

    private GameObject storyPanelParent;
    /// <summary>
    /// Set to true for a quarter second after each touchpad swipe by OculusTouchpadHandler and
    /// stopIgnoringClicks. It is not read anywhere in this class.
    /// </summary>
    public bool ignoreClicks = false;

    /// <summary>
    /// Coroutine: it waits for the first tab to finish building before setupTabBar runs, because
    /// setupTabBar reads viewingTab to choose which tab button is selected.
    /// </summary>
    public IEnumerator Start()
    {
        base.Start();

        FindObjectOfType<CameraInputSystem>().transform.Find("InputController").gameObject.SetActive(true);

        OVRTouchpad.Create();
        // Removed again in OnDestroy so the handler stops firing for this controller once it is
        // destroyed.
        OVRTouchpad.TouchHandler += OculusTouchpadHandler;
        ignoreClicks = false;


        // Story panels are reparented under this object, so one rotation of it scrolls the whole
        // ring.
        storyPanelParent = new GameObject("Story Panel Parent");
        storyPanelParent.transform.position = Vector3.zero;
        storyPanelParent.transform.eulerAngles = Vector3.zero;

        // Setup analytics
        SfxPlayer.setupSounds(GameObject.Find("PrivacyPolicyLink"));
        AnalyticsHelper.ScreenView(AnalyticsHelper.SCREEN_MAIN_MENU);
        setupCopyright();
        foreach (OVRTrackedRemote controllerModel in Resources.FindObjectsOfTypeAll<OVRTrackedRemote>())
        {
            controllerModel.gameObject.SetActive(true);
        }

        setupDeviceParams();
        // A pending deletion is carried out here and then cleared, so it runs only once.
        if (Helpers.delayedDeleteContentId != null)
        {
            DownloadManager.instance.deleteDownload(Helpers.delayedDeleteContentId);
            Helpers.delayedDeleteContentId = null;
        }

        retryButton.SetOnClickListener(this);
        retryButton.gameObject.SetActive(false);
        // viewingTab is set to "init" before either show call. Otherwise the early-return guard in
        // showStories or showLocal would skip the build when the scene is entered with that tab
        // remembered.
        if (Helpers.viewingTab == "STORIES")
        {
            Helpers.viewingTab = "init";
            yield return StartCoroutine(showStories());
        }
        else
        {
            Helpers.viewingTab = "init";
            yield return StartCoroutine(showLocal());
        }

        // Disable loading texture
        Camera.main.clearFlags = CameraClearFlags.Skybox;
        yield return null;
        setupTabBar();
        FadeIn();
        SfxPlayer.instance.startBgm();
        // Keyboard shortcuts that reload FirebaseManager on the dev, staging or release channel.
        ShortcutHelper.instance.registerShortcut(KeyCode.D, SwitchToDev, "reload with dev channel");
        ShortcutHelper.instance.registerShortcut(KeyCode.S, SwitchToStaging, "reload with staging channel");
        ShortcutHelper.instance.registerShortcut(KeyCode.R, SwitchToRelease, "reload with release channel");
    }

    private void setupCopyright()
    {
        // The year comes from the device clock at run time.
        string copyrightNoticeText = $"© {DateTime.Now.Year} NORTHWIND BROADCASTING";
        GameObject.Find("copyright").GetComponent<TMP_Text>()
            .SetText(copyrightNoticeText);
    }

    public void openPrivacyPolicyScene()
    {
        OpenScene("PrivacyPolicyScene");
    }

    private void setupDeviceParams() {
        if (DeviceUtil.IsOculusGo)
        {
            // WQHD = 1280 * 1440, Quest = 2K = 2560 * 1440.
            // To render the same resolution as Quest, we need 
            // the scaling factor (2560 * 1440) / (1280 * 1440) = 2.
            // However, the most recent system update for OGO feels blurred
            // at scale 2. 1.40625 looks like a clear image for OGO based on
            // our testing.
            XRSettings.eyeTextureResolutionScale = 1.40625f;
        }
    }

    #region IOnButtonClick Implementation

    /// <summary>
    /// Destroys the FirebaseManager object before StartupScene loads, so the retry does not carry
    /// the failed manager object into it.
    /// </summary>
    public void OnButtonClick()
        // Triggered by retryButton.SetOnClickListener(this);
    {
        AnalyticsHelper.RetryConnectionClicked();
        UnityEngine.Object.Destroy(FirebaseManager.instance.gameObject);
        SceneManager.LoadScene("StartupScene");
    }
    #endregion
    private void SwitchToDev()
    {
        FirebaseManager.Reload(FirebaseManager.CHANNEL_DEV);
    }

    private void SwitchToStaging()
    {
        FirebaseManager.Reload(FirebaseManager.CHANNEL_STAGING);
    }

    private void SwitchToRelease()
    {
        FirebaseManager.Reload(FirebaseManager.CHANNEL_RELEASE);
    }

    /// <summary>
    /// Must run after a tab has been shown, since the selection state comes from viewingTab.
    /// Clicking a tab that is already open still fires its listener, and showStories or showLocal
    /// then returns at once through its guard.
    /// </summary>
    private void setupTabBar()
    {
        Transform tabContainer = GameObject.Find("TabContainer").transform;
        btnStories = tabContainer.Find("left").GetComponent<TabButton>();
        btnLocal = tabContainer.Find("center").GetComponent<TabButton>();

        downloadedSpinner = btnLocal.transform.Find("SpinnerCanvas").gameObject;
        downloadedSpinner.SetActive(false);
        settings = tabContainer.Find("Settings").GetComponent<SettingsController>();
        btnStories.setSelected(Helpers.viewingTab == "STORIES");
        btnLocal.setSelected(Helpers.viewingTab == "LOCAL");
        settings.SetActive(false);
            
        // Add listener
        EventTrigger.Entry entry = new EventTrigger.Entry {eventID = EventTriggerType.PointerClick};
        entry.callback.AddListener((eventData) =>
        {
            AnalyticsHelper.MenuTabClicked(AnalyticsHelper.TAB_STORIES);
            btnStories.setSelected(true);
            btnLocal.setSelected(false);
            settings.SetActive(false);
            StartCoroutine(showStories());
        });
        btnStories.GetComponent<EventTrigger>().triggers.Add(entry);

        entry = new EventTrigger.Entry {eventID = EventTriggerType.PointerClick};
        entry.callback.AddListener((eventData) =>
        {
            AnalyticsHelper.MenuTabClicked(AnalyticsHelper.TAB_DOWNLOADS);
            btnStories.setSelected(false);
            btnLocal.setSelected(true);
            settings.SetActive(false);
            StartCoroutine(showLocal());
        });
        btnLocal.GetComponent<EventTrigger>().triggers.Add(entry);
    }

    /// <summary>
    /// Stops at once if Stories is already open. Otherwise it clears the list, builds one panel per
    /// live collection, loads thumbnails one at a time, centres the ring, and shows the panels.
    /// </summary>
    private IEnumerator showStories()
    {
        if (Helpers.viewingTab == "STORIES")
        {
            yield break;
        }

        // Undoes any rotation left from earlier scrolling, so the new ring starts from zero.
        storyPanelParent.transform.eulerAngles = Vector3.zero;

        downloadOnlyOnWifiCanvas.SetActive(false);
        noLocalContentMessage.SetActive(false);

        Helpers.viewingTab = "STORIES";
        foreach (var panel in storyPanels)
        {
            Object.Destroy(panel);
        }

        storyPanels.Clear();

        // With a failed FirebaseManager, no panels are built. Only the no-internet message and the
        // retry button are shown.
        if (FirebaseManager.instance.failed)
        {
            noInternetMessage.SetActive(true);
            retryButton.gameObject.SetActive(true);
            yield break;
        }

        // Keys 1 to 9 open the first nine stories. The label uses the zero-based index, so key 1
        // is labelled "Open Story 0".
        KeyCode[] shortcuts = new KeyCode[]
        {
            KeyCode.Alpha1,
            KeyCode.Alpha2,
            KeyCode.Alpha3,
            KeyCode.Alpha4,
            KeyCode.Alpha5,
            KeyCode.Alpha6,
            KeyCode.Alpha7,
            KeyCode.Alpha8,
            KeyCode.Alpha9
        };
        int shortcutIndex = 0;

        foreach (LiveCollection lc in FirebaseManager.instance.contentList.live_collections)
        {
            GameObject panel = Instantiate(storyPanelPrefab);
            StoryPanelController spc = panel.GetComponentInChildren<StoryPanelController>();
            // fadePanel and setActiveColliders find panels by this order value.
            spc.id = lc.id;
            spc.order = lc.order;
            storyPanels.Add(panel);

            if (shortcutIndex < shortcuts.Length)
            {
                ShortcutHelper.instance.registerShortcut(shortcuts[shortcutIndex], delegate
                {
                    // Each foreach iteration has its own lc, so every shortcut opens its own
                    // story.
                    LoadStoryScene(lc.id);
                }, "Open Story " + shortcutIndex);
                shortcutIndex++;
            }
        }

        Helpers.arrangeStoryPanels(storyPanels);

        // Panels stay hidden while their thumbnails load.
        foreach (GameObject panel in storyPanels)
        {
            panel.SetActive(false);
        }

        for (int i = 0; i < storyPanels.Count; i++)
        {
            StoryPanelController spc = storyPanels[i].GetComponentInChildren<StoryPanelController>();
            // The controller's grandparent transform is moved under the rotating parent.
            spc.transform.parent.parent = storyPanelParent.transform;
            // live_collections[i] pairs with storyPanels[i] because both were filled in the same
            // order.
            LiveCollection lc = FirebaseManager.instance.contentList.live_collections[i];
            Collection c = FirebaseManager.instance.getCollection(lc.id);

            // Each thumbnail load yields, so the Downloads tab can take over between loads, which
            // the check below catches.
            yield return StartCoroutine(
                ImageManager.instance.loadImage(c.getThumbnail(), new MaterialTarget(spc.GetComponent<MeshRenderer>().material))
            );
            // The Downloads tab was opened meanwhile and has rebuilt the shared list.
            if (Helpers.viewingTab != "STORIES")
            {
                yield break;
            }
        }
        
        // With more than five panels, the ring is turned by angleBetweenPanels × (Count − 5) / 2.
        // For example, 9 panels turn it by 2 × angleBetweenPanels. Panels from index 6 on are
        // hidden instantly, while index 5, the partial neighbour at pivot + 3, stays visible.
        if (storyPanels.Count > 5)
        {
            storyPanelParent.transform.eulerAngles = new Vector3(0.0f, (Helpers.angleBetweenPanels * (storyPanels.Count - 5.0f)) / 2.0f, 0.0f);

            pivot = 2;
            for (int i = 6; i < storyPanels.Count; ++i)
            {
                fadeFull(i, 0.0f, 0.0f);
            }
            
        }

        // Each panel is activated at a far-off point, its arranged position is saved, and after
        // one frame the saved positions are put back.
        List<Vector3> positions = new List<Vector3>();
        for (int i = 0; i < storyPanels.Count; i++)
        {
            Transform panel = storyPanels[i].transform;
            panel.gameObject.SetActive(true);
            positions.Add(panel.position);
            panel.position = new Vector3(0.0f, -1000.0f, -1000.0f);
        }

        yield return null;
        if (Helpers.viewingTab != "STORIES")
        {
            yield break;
        }
        for (int i = 0; i < storyPanels.Count; i++)
        {
            Transform panel = storyPanels[i].transform;
            panel.position = positions[i];
        }

        // With pivot 2, colliders are enabled for orders −1 to 5, which in practice means 0 to 5.
        setActiveColliders(pivot);
    }

    /// <summary>
    /// Animates one float property on the material of the panel whose order matches. Orders outside
    /// 0 to Count − 1 are ignored, which keeps setFadeState's loops harmless at the ends (for
    /// example pivot − 3 = −1 when pivot is 2). The tween starts from the current value, so a fade
    /// that is cut off carries on from where it stopped.
    /// </summary>
    public void fadePanel(int order, string property, float to, float time)
    {
        if (order < 0 || order >= storyPanels.Count)
        {
            return;
        }

        Material mat = null;
        foreach (GameObject panel in storyPanels)
        {
            StoryPanelController spc = panel.GetComponentInChildren<StoryPanelController>();
            if (spc && spc.order == order)
            {
                mat = panel.GetComponentInChildren<Renderer>().material;
                break;
            }
        }

        // _FadeLeftEdge is 1 for panels left of pivot, and also for the pivot panel itself while a
        // left scroll is running.
        bool leftEdge = order < pivot || (order == pivot && scrollMode == ScrollMode.LEFT);

        float fadeFrom = mat.GetFloat(property);
        mat.SetFloat("_FadeLeftEdge", leftEdge ? 1 : 0);
        LeanTween.value(fadeFrom, to, time).setEase(LeanTweenType.easeInOutQuad).
        setOnUpdate((float val) => {
            mat.SetFloat(property, val);
        });
    }

    /// <summary>
    /// setFadeState calls this with 1 for the visible window and its neighbours, and with 0 for
    /// panels beyond them. A time of 0 snaps the value.
    /// </summary>
    public void fadeFull(int order, float to, float time)
    {
        fadePanel(order, "_FullFade", to, time);
    }
    
    /// <summary>
    /// Moves at most maxScroll panels and stops when pivot reaches Count-3, leaving the last panel
    /// at pivot+2. Example: with 12 panels and pivot 2, the first swipe gives min(5, 7) = 5, so
    /// pivot becomes 7. The next gives min(5, 2) = 2, so pivot becomes 9. With five panels or
    /// fewer, or on the Downloads tab, nothing scrolls.
    /// </summary>
    public void scrollStoriesLeft()
    {
        int scrollAmount = Mathf.Min(maxScroll, storyPanels.Count - pivot - 3);
        if (scrollMode == ScrollMode.NONE && scrollAmount > 0 && Helpers.viewingTab == "STORIES")
        {
            scrollMode = ScrollMode.LEFT;
            setFadeState(pivot + scrollAmount);
            // The rotation is relative to the current angles. scrollMode goes back to NONE only in
            // the completion callback, so swipes made during the tween are dropped.
            LeanTween.rotate(storyPanelParent, (storyPanelParent.transform.eulerAngles - new Vector3(0, scrollAmount * Helpers.angleBetweenPanels, 0)), rotateTime)
                .setEase(LeanTweenType.easeInOutQuad)
                .setOnComplete(() =>
                {
                    scrollMode = ScrollMode.NONE;
                });
        }
    }
        
    /// <summary>
    /// Moves at most maxScroll panels back toward pivot 2. For example, from pivot 9: min(5, 7) = 5
    /// gives pivot 4, and then min(5, 2) = 2 gives pivot 2, after which nothing scrolls.
    /// </summary>
    public void scrollStoriesRight()
    {
        int scrollAmount = Mathf.Min(maxScroll, pivot - 2);
            
        if (scrollMode == ScrollMode.NONE && scrollAmount != 0 && Helpers.viewingTab == "STORIES")
        {
            scrollMode = ScrollMode.RIGHT;
            setFadeState(pivot - scrollAmount);
            LeanTween.rotate(storyPanelParent, (storyPanelParent.transform.eulerAngles + new Vector3(0, scrollAmount * Helpers.angleBetweenPanels, 0)), rotateTime)
                .setEase(LeanTweenType.easeInOutQuad)
                .setOnComplete(() =>
                {
                    scrollMode = ScrollMode.NONE;
                });
        }
    }

    /// <summary>
    /// Enables the explore and quick-launch areas for orders within 3 of pivot: the five visible
    /// panels plus the partial one on each side. The parameter hides the field of the same name.
    /// </summary>
    private void setActiveColliders(int pivot)
    {
        foreach (GameObject panel in storyPanels)
        {
            StoryPanelController spc = panel.GetComponentInChildren<StoryPanelController>();
            if (spc.order >= (pivot - 3) && spc.order <= (pivot + 3))
            {
                spc.exploreArea.gameObject.SetActive(true);
                spc.quickLaunchArea.gameObject.SetActive(true);
            }
            else
            {
                spc.exploreArea.gameObject.SetActive(false);
                spc.quickLaunchArea.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Order matters. The five centre panels are faded before this.pivot changes, so fadePanel
    /// works out their edge flag from the old pivot, while the pivot ± 3 panels and the outer
    /// panels use the new one. Example with 12 panels moving to pivot 7: orders 5–9 fade in over
    /// 1.25 s, 4 and 10 snap to full, and 0–3 and 11 fade out.
    /// </summary>
    private void setFadeState(int pivot)
    {
        setActiveColliders(pivot);
        for (int i = pivot - 2; i <= pivot + 2; ++i)
        {
            fadeFull(i, 1.0f, fadeTime);
        }

        this.pivot = pivot;
        fadeFull(pivot - 3, 1.0f, 0.0f);
        fadeFull(pivot + 3, 1.0f, 0.0f);
        for (int i = 0; i <= (pivot - 4); ++i)
        {
            fadeFull(i, 0.0f, fadeTime);
        }

        for (int i = (pivot + 4); i < storyPanels.Count; ++i)
        {
            fadeFull(i, 0.0f, fadeTime);
        }
    }

    /// <summary>
    /// Looking at the partial panel on either side scrolls the ring toward it. Any other order does
    /// nothing.
    /// </summary>
    public void lookAtPanel(int order)
    {
        // Need to shift the stories
        if (order == pivot - 3)
        {
            scrollStoriesRight();
        }

        if (order == pivot + 3)
        {
            scrollStoriesLeft();
        }
    }

    private void OculusTouchpadHandler(object sender, EventArgs e)
    {
        OVRTouchpad.TouchArgs touchArgs = (OVRTouchpad.TouchArgs)e;
        // The click-ignore window starts even when the scroll that follows is refused.
        if (touchArgs.TouchType == OVRTouchpad.TouchEvent.Left)
        {
            ignoreClicks = true;
            StartCoroutine(stopIgnoringClicks());
            scrollStoriesLeft();
        }
        else if (touchArgs.TouchType == OVRTouchpad.TouchEvent.Right)
        {
            ignoreClicks = true;
            StartCoroutine(stopIgnoringClicks());
            scrollStoriesRight();
        }
    }

    /// <summary>
    /// Every swipe starts its own timer, and the flag goes false when the first of these timers
    /// ends.
    /// </summary>
    private IEnumerator stopIgnoringClicks()
    {
        yield return new WaitForSeconds(0.25f);
        ignoreClicks = false;
    }

    /// <summary>
    /// Stops at once if Downloads is already open. Otherwise it lists finished downloads from disk,
    /// then adds panels for queued downloads with an overlay on each, arranges them, and shows
    /// either the panels or the empty message.
    /// </summary>
    private IEnumerator showLocal()
    {
        if (Helpers.viewingTab == "LOCAL")
        {
            yield break;
        }

        // The wifi-only notice is shown on every device except Oculus Go.
        downloadOnlyOnWifiCanvas.SetActive(!DeviceUtil.IsOculusGo);

        noInternetMessage.SetActive(false);
        retryButton.gameObject.SetActive(false);

        Helpers.viewingTab = "LOCAL";
        foreach (var panel in storyPanels)
        {
            Object.Destroy(panel);
        }

        storyPanels.Clear();

        // Drops the last segment of persistentDataPath and appends "/content", so "/a/b/files"
        // becomes "/a/b/content". The folder is created if missing, so GetDirectories works on
        // first run.
        string contentPath = Application.persistentDataPath.Remove(Application.persistentDataPath.LastIndexOf('/')) + "/content";
        DirectoryInfo dir = new DirectoryInfo(contentPath);
        if (!dir.Exists)
        {
            dir.Create();
        }
        
        DirectoryInfo[] downloads = dir.GetDirectories();
        // Each subfolder is one download. It is listed only if it holds both content.json and a
        // file named sentinel; a folder missing either is skipped.
        foreach (DirectoryInfo di in downloads)
        {
            bool hasSentinel = false;
            string jsonPath = null;
            foreach (var file in di.GetFiles())
            {
                if (file.Name == "content.json")
                {
                    jsonPath = file.FullName;
                }

                if (file.Name == "sentinel")
                {
                    hasSentinel = true;
                }
            }

            if (jsonPath != null && hasSentinel)
            {
                jsonPath = "file://" + jsonPath;
                WWW www = new WWW(jsonPath);
                yield return www;
                // The Stories tab was opened meanwhile and has rebuilt the shared list.
                if (Helpers.viewingTab != "LOCAL")
                {
                    yield break;
                }
                // SimpleJSON's ToString keeps the quotes around a string value, so Replace strips
                // them before the type is compared. The full text is then read again with
                // JsonUtility into the matching class. A type that matches none of the three adds
                // no panel.
                JSONNode node = JSON.Parse(www.text);
                
                string type = node["type"].ToString().Replace("\"", string.Empty);

                if (type == Strings.IMAGE)
                {
                    var i = JsonUtility.FromJson<Image>(www.text);
                    // The thumbnail path in the JSON is relative, so the download folder is put in
                    // front of it.
                    i.setThumbnail(di.FullName + Path.DirectorySeparatorChar + i.getThumbnail());
                    yield return StartCoroutine(addImagePanel(i));
                }

                if (type == Strings.GALLERY)
                {
                    var g = JsonUtility.FromJson<Gallery>(www.text);
                    g.setThumbnail(di.FullName + Path.DirectorySeparatorChar + g.getThumbnail());
                    yield return StartCoroutine(addGalleryPanel(g));
                }

                if (type == Strings.VIDEO)
                {
                    var v = JsonUtility.FromJson<Video>(www.text);
                    v.setThumbnail(di.FullName + Path.DirectorySeparatorChar + v.getThumbnail());
                    yield return StartCoroutine(addVideoPanel(v));
                }
                www.Dispose();
            }
        }

        if (Helpers.viewingTab != "LOCAL")
        {
            yield break;
        }

        // Queued downloads
        var downloadingIds = new List<string>();
        foreach (string id in DownloadManager.instance.queuedIds)
        {
            if (!downloadingIds.Contains(id))
            {
                downloadingIds.Add(id);
            }
        }

        foreach (string id in downloadingIds)
        {
            // Queued items are built from FirebaseManager's metadata, not from disk. If the type
            // matches none of the three, no panel is added, findContentPanelById returns null and
            // no overlay is attached.
            string type = FirebaseManager.instance.getContentType(id);
            if (type == Strings.IMAGE)
            {
                Image i = FirebaseManager.instance.getImage(id);
                yield return StartCoroutine(addImagePanel(i));
            }

            if (type == Strings.GALLERY)
            {
                Gallery g = FirebaseManager.instance.getGallery(id);
                yield return StartCoroutine(addGalleryPanel(g));
            }

            if (type == Strings.VIDEO)
            {
                Video v = FirebaseManager.instance.getVideo(id);
                yield return StartCoroutine(addVideoPanel(v));
            }

            if (Helpers.viewingTab != "LOCAL")
            {
                yield break;
            }

            GameObject panel = findContentPanelById(id);
            displayDownloadingMessage(panel);
        }

        DownloadManager.instance.getDownloadOverlay();
        // Panels are laid out while still hidden and are activated only when the list is not
        // empty.
        Helpers.arrangePanels(storyPanels);

        if (storyPanels.Count == 0)
        {
            noLocalContentMessage.SetActive(true);
        }
        else
        {
            noLocalContentMessage.SetActive(false);
            foreach (GameObject panel in storyPanels)
            {
                panel.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns the first panel whose ContentPanelTag id matches, or null if none does.
    /// </summary>
    private GameObject findContentPanelById(string id)
    {
        foreach (var panel in storyPanels)
        {
            if (panel.GetComponentInChildren<ContentPanelTag>().id == id)
            {
                return panel;
            }
        }

        return null;
    }

    /// <summary>
    /// Destroy takes effect later, so the Downloads tab is rebuilt after a two-frame wait.
    /// </summary>
    public void removeStoryPanel(GameObject panel)
    {
        storyPanels.Remove(panel);
        Object.Destroy(panel);
        StartCoroutine(delayResetLocalTab());
    }

    private IEnumerator delayResetLocalTab()
    {
        yield return null;
        yield return null;
        // Any value other than "LOCAL" gets past showLocal's guard, so the tab is rebuilt from
        // scratch.
        Helpers.viewingTab = "Reset Local";
        yield return StartCoroutine(showLocal());
    }

    /// <summary>
    /// Puts an overlay, scaled by 1.25, at the origin of the panel's first child with no local
    /// rotation. A null panel is ignored.
    /// </summary>
    private void displayDownloadingMessage(GameObject panel)
    {
        if (panel == null)
        {
            return;
        }

        DownloadOverlay status =
            Instantiate(downloadOverlayPrefab).GetComponent<DownloadOverlay>();
        status.updateState();
        status.transform.localScale = new Vector3(1.25f, 1.25f, 1f);
        status.transform.SetParent(panel.transform.GetChild(0));
        status.transform.localPosition = Vector3.zero;
        status.transform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// The panel is added to the list hidden and is shown by showLocal at the end. The
    /// ContentPanelTag id is what findContentPanelById and the Open methods match against. Any
    /// display format other than linear gets the 360 type.
    /// </summary>
    private IEnumerator addVideoPanel(Video v)
    {
        GameObject panel = Instantiate(contentPanelPrefab);
        storyPanels.Add(panel);
        panel.SetActive(false);
        ContentPanelTag cpt = panel.AddComponent<ContentPanelTag>();
        cpt.id = v.id;

        EventTrigger.Entry entry = new EventTrigger.Entry {eventID = EventTriggerType.PointerClick};
        entry.callback.AddListener((eventData) => { StartCoroutine(delayOpenVideo(v)); });
        panel.transform.GetChild(0).GetComponent<EventTrigger>().triggers.Add(entry);

        GameObject details = panel.transform.Find("ContentDetails").gameObject;
        panel.GetComponent<ContentPanelController>().setContentType(
            v.getPreferredRepresentation().display_format == Strings.LINEAR
                ? ContentPanelController.ContentType.VIDEO
                : ContentPanelController.ContentType.VIDEO360);
        details.SetActive(false);


        yield return StartCoroutine(
            ImageManager.instance.loadImage(v.getThumbnail(),
                new MaterialTarget(
                    panel.transform.GetChild(0).GetComponent<MeshRenderer>().material))
        );
    }

    /// <summary>
    /// Waits for the length of the tap sound, then logs the selection and opens the video with no
    /// story id.
    /// </summary>
    private IEnumerator delayOpenVideo(Video v)
    {
        yield return new WaitForSeconds(SfxPlayer.getTapLength());
        AnalyticsHelper.ContentSelected(AnalyticsHelper.CONTENT_TYPE_VIDEO, v.id, v.title, string.Empty, "Downloads");
        OpenVideo(v, null);
    }

    /// <summary>
    /// Same pattern as addVideoPanel: a hidden, tagged panel with a click listener. The image's
    /// display_format picks the flat or the 360 type.
    /// </summary>
    private IEnumerator addImagePanel(Image i)
    {
        GameObject panel = Instantiate(contentPanelPrefab);
        storyPanels.Add(panel);
        panel.SetActive(false);
        ContentPanelTag cpt = panel.AddComponent<ContentPanelTag>();
        cpt.id = i.id;

        EventTrigger.Entry entry = new EventTrigger.Entry {eventID = EventTriggerType.PointerClick};
        entry.callback.AddListener((eventData) => { StartCoroutine(delayOpenImage(i)); });
        panel.transform.GetChild(0).GetComponent<EventTrigger>().triggers.Add(entry);

        GameObject details = panel.transform.Find("ContentDetails").gameObject;
        panel.GetComponent<ContentPanelController>().setContentType(
            i.display_format == Strings.LINEAR
                ? ContentPanelController.ContentType.IMAGE
                : ContentPanelController.ContentType.IMAGE360);
        details.SetActive(false);

        yield return StartCoroutine(
            ImageManager.instance.loadImage(i.getThumbnail(),
                new MaterialTarget(
                    panel.transform.GetChild(0).GetComponent<MeshRenderer>().material))
        );
    }

    private IEnumerator delayOpenImage(Image i)
    {
        yield return new WaitForSeconds(SfxPlayer.getTapLength());
        AnalyticsHelper.ContentSelected(AnalyticsHelper.CONTENT_TYPE_IMAGE, i.id, i.title, string.Empty, "Downloads");
        OpenImage(i.id, null);
    }

    /// <summary>
    /// Same pattern again, except that galleries always get the GALLERY type.
    /// </summary>
    private IEnumerator addGalleryPanel(Gallery g)
    {
        GameObject panel = Instantiate(contentPanelPrefab);
        storyPanels.Add(panel);
        panel.SetActive(false);
        ContentPanelTag cpt = panel.AddComponent<ContentPanelTag>();
        cpt.id = g.id;

        EventTrigger.Entry entry = new EventTrigger.Entry {eventID = EventTriggerType.PointerClick};
        entry.callback.AddListener((eventData) => { StartCoroutine(delayOpenGallery(g)); });
        panel.transform.GetChild(0).GetComponent<EventTrigger>().triggers.Add(entry);

        GameObject details = panel.transform.Find("ContentDetails").gameObject;
        panel.GetComponent<ContentPanelController>()
            .setContentType(ContentPanelController.ContentType.GALLERY);

        details.SetActive(false);

        yield return StartCoroutine(
            ImageManager.instance.loadImage(g.getThumbnail(),
                new MaterialTarget(
                    panel.transform.GetChild(0).GetComponent<MeshRenderer>().material))
        );
    }

    private IEnumerator delayOpenGallery(Gallery g)
    {
        yield return new WaitForSeconds(SfxPlayer.getTapLength());
        AnalyticsHelper.ContentSelected(AnalyticsHelper.CONTENT_TYPE_GALLERY, g.id, g.title, string.Empty, "Downloads");
        OpenPhotoGallery(g.id, null);
    }

    /// <summary>
    /// Returns without opening while any DownloadOverlay sits under a panel tagged with this id.
    /// The ids are stored and the GalleryScene is loaded.
    /// </summary>
    public void OpenImage(string imageId, string storyId = null)
    {
        foreach (var status in FindObjectsOfType<DownloadOverlay>())
        {
            if (status.GetComponentInParent<ContentPanelTag>().id == imageId)
            {
                return;
            }
        }

        DownloadManager.instance.setIds(storyId, imageId);
        GallerySceneController.SetImageData(storyId, imageId);
        OpenScene("GalleryScene");
    }

    public void OpenPhotoGallery(string galleryId, string storyId = null)
    {
        foreach (var status in FindObjectsOfType<DownloadOverlay>())
        {
            if (status.GetComponentInParent<ContentPanelTag>().id == galleryId)
            {
                return;
            }
        }

        DownloadManager.instance.setIds(storyId, galleryId);
        GallerySceneController.SetGalleryData(storyId, galleryId);
        OpenScene("GalleryScene");
    }

    /// <summary>
    /// Refused in the same way while a download overlay covers this video. The lowercased display
    /// format of the preferred representation picks linear mode; any other value plays as 360.
    /// </summary>
    public void OpenVideo(Video v, string storyId = null)
    {
        foreach (var status in FindObjectsOfType<DownloadOverlay>())
        {
            if (status.GetComponentInParent<ContentPanelTag>().id == v.id)
            {
                return;
            }
        }

        DownloadManager.instance.setIds(storyId, v.id);
        Representation r = v.getPreferredRepresentation();
        VideoPlayerController.MODE mode = r.display_format.ToLower() == Strings.LINEAR
            ? VideoPlayerController.MODE.LINEAR
            : VideoPlayerController.MODE.VR_360;
        VideoSceneController.SetVideoData(storyId, v.id, mode);
        AnalyticsHelper.VideoView(v.id, v.title, r.display_format);
        OpenScene("VideoScene");
        // Background music is stopped after the scene load has been requested.
        SfxPlayer.instance.stopBgm();
    }

    /// <summary>
    /// Switches the spinner only when its state has to change. The null check covers frames before
    /// setupTabBar has run, since it runs only after Start's tab coroutine.
    /// </summary>
    private void Update()
    {
        base.Update();
        if (DownloadManager.instance.isDownloaderActive())
        {
            if (downloadedSpinner && !downloadedSpinner.activeSelf)
            {
                downloadedSpinner.SetActive(true);
            }
        }
        else if (downloadedSpinner && downloadedSpinner.activeSelf)
        {
            downloadedSpinner.SetActive(false);
        }
    }

    public void OnDestroy()
    {
        OVRTouchpad.TouchHandler -= OculusTouchpadHandler;
    }


    /// <summary>
    /// Without internet, it tears down the FirebaseManager object and returns to StartupScene
    /// instead of opening the story.
    /// </summary>
    public void LoadStoryScene(string story)
    {
        AnalyticsHelper.StorySelected(story);
        if (Helpers.hasInternet())
        {
            StorySceneController.SetStoryId(story);
            OpenScene("StoryScene");
        }
        else
        {
            UnityEngine.Object.Destroy(FirebaseManager.instance.gameObject);
            OpenScene("StartupScene");
        }
    }

    /// <summary>
    /// Back does nothing on the home menu.
    /// </summary>
    protected override void OnBackPressed()
    {
    }

    public void highlightPrivacyPolicyLink(TextMeshPro tmp)
    {
        tmp.color = Color.white;
    }

    public void unHighlightPrivacyPolicyLink(TextMeshPro tmp)
    {
        // The unhighlighted link is opaque grey, 0xA3 on each colour channel.
        tmp.color = new Color32(0xA3, 0xA3, 0xA3, 0xFF);
    }
}
