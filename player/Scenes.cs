// The build's scenes and prefabs: the objects, fields and EventTrigger wiring that the scripts look
// up, as the Unity editor would have saved them. No art: blank materials and textures.
using System;
using ControllerSelection;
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
        /// Pairs each scene name with the method that builds its objects; Host.Launch calls this
        /// before booting StartupScene by name.
        /// </summary>
        public static void Register()
        {
            Engine.RegisterScene("StartupScene", StartupScene);
            Engine.RegisterScene("PrivacyPolicyScene", PrivacyPolicyScene);
            Engine.RegisterScene("HomeScene", HomeScene);
            Engine.RegisterScene("OculusEntitlementError", OculusEntitlementError);
            Engine.RegisterScene("StoryScene", StoryScene);
            Engine.RegisterScene("GalleryScene", GalleryScene);
            Engine.RegisterScene("VideoScene", VideoScene);
        }

        // ------------------------------------------------------------------ building blocks

        static GameObject Obj(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            // worldPositionStays false keeps the local values, so a new child sits at its parent's
            // origin until moved.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// The position is local to the parent; with a null parent it is the root's own position.
        /// </summary>
        static GameObject Obj(string name, Transform parent, Vector3 position)
        {
            var go = Obj(name, parent);
            go.transform.localPosition = position;
            return go;
        }

        static MeshRenderer Quad(string name, Transform parent)
        {
            var r = Obj(name, parent).AddComponent<MeshRenderer>();
            // Each quad gets its own material named after the object, so changing one quad's
            // sharedMaterial leaves the others alone.
            r.sharedMaterial = new Material(name);
            return r;
        }

        /// <summary>
        /// Text objects carry a RectTransform, added before the text component; the type parameter
        /// chooses the TMP_Text kind, and the autoplay label uses TextMeshProUGUI.
        /// </summary>
        static T Text<T>(string name, Transform parent, string text) where T : TMP_Text
        {
            var go = Obj(name, parent);
            go.AddComponent<RectTransform>();
            var t = go.AddComponent<T>();
            t.text = text;
            return t;
        }

        /// <summary>
        /// The short form builds a world-space TextMeshPro.
        /// </summary>
        static TextMeshPro Text(string name, Transform parent, string text) { return Text<TextMeshPro>(name, parent, text); }

        /// <summary>An entry as the editor saves it in an EventTrigger.</summary>
        static EventTrigger On(GameObject go, EventTriggerType type, Action handler)
        {
            // An existing EventTrigger is reused, so several On calls on one object add entries to
            // one trigger. The trigger is returned; the story panel stores it as its explore and
            // quick-launch areas.
            var et = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
            var entry = new EventTrigger.Entry { eventID = type };
            // The listener ignores the event data and just calls the handler.
            entry.callback.AddListener(_ => handler());
            et.triggers.Add(entry);
            return et;
        }

        /// <summary>
        /// A 1x1 texture with only a name, enough for the tree to show which one is assigned.
        /// </summary>
        static Texture2D Blank(string name) { return new Texture2D(1, 1) { name = name }; }

        /// <summary>A TabButton: the label canvas, the selection outline and the background.</summary>
        static TabButton Tab(string name, Transform parent, string label)
        {
            // The EventTrigger is added empty, before TabButton; later On calls on a tab, such as
            // the Settings tab's click, add entries to this same trigger. Children are Canvas
            // (holding Label), outline and bg, in that order.
            var go = Obj(name, parent);
            go.AddComponent<EventTrigger>();
            var tab = go.AddComponent<TabButton>();
            Text("Label", Obj("Canvas", go.transform).transform, label);
            Quad("outline", go.transform);
            Quad("bg", go.transform);
            return tab;
        }

        /// <summary>A BackButton (or a button built like it): a background and a label.</summary>
        static BackButton Button(string name, Transform parent, string label)
        {
            // No EventTrigger is added here; the scenes that need pointer events on such a button
            // add them with On.
            var go = Obj(name, parent);
            var b = go.AddComponent<BackButton>();
            Quad("bg", go.transform);
            Text("Label", go.transform, label);
            return b;
        }

        /// <summary>
        /// The camera rig of every scene: CameraInputSystem with the MainCamera and its screen
        /// fade, the InputController with its gaze and controller objects, and the pointer.
        /// </summary>
        static void CameraRig()
        {
            // Root of the rig; the eye sits at CameraInputSystem/OVRCameraRig/CenterEyeAnchor.
            var root = Obj("CameraInputSystem");
            root.AddComponent<CameraInputSystem>();
            var eye = Obj("CenterEyeAnchor", Obj("OVRCameraRig", root.transform).transform);
            // The MainCamera tag is what Camera.main looks for, so the look command turns this
            // camera.
            eye.tag = "MainCamera";
            eye.AddComponent<Camera>();
            eye.AddComponent<OVRScreenFade>();

            var input = Obj("InputController", root.transform);
            var ic = input.AddComponent<InputController>();
            ic.GazePointer = Obj("GazePointer", input.transform);
            // The cursor is a child of the gaze pointer, so deactivating the pointer also hides
            // the cursor.
            ic.GazeCursor = Obj("GazeCursor", ic.GazePointer.transform);
            ic.RightController = Obj("RightController", input.transform);
            ic.RightController.AddComponent<OVRTrackedRemote>();
            ic.LeftController = Obj("LeftController", input.transform);
            ic.LeftController.AddComponent<OVRTrackedRemote>();
            ic.LoadingSpinner = Obj("LoadingSpinner", input.transform);
            ic.LoadingSpinner.AddComponent<Spin>();

            var pointer = Obj("PointerVisualizer", root.transform);
            var vis = pointer.AddComponent<OVRPointerVisualizer>();
            pointer.AddComponent<LineRenderer>().startWidth = 0.01f;
            // PointerTip must stay the visualizer's first child: the click command moves child 0
            // when given coordinates. GazeRing, added after it, is the visualizer's gaze pointer.
            Obj("PointerTip", pointer.transform);
            vis.gazePointer = Quad("GazeRing", pointer.transform).gameObject;
        }

        // ------------------------------------------------------------------ scenes

        static void StartupScene()
        {
            CameraRig();
            var controller = Obj("StartupSceneController").AddComponent<StartupSceneController>();
            // The spinner canvas is 3 m ahead of the origin; the controller gets its Canvas
            // component.
            var spinner = Obj("SpinnerCanvas", null, new Vector3(0, 0, 3));
            controller.spinner = spinner.AddComponent<Canvas>();
            spinner.AddComponent<CanvasInput>();
            Quad("Spinner", spinner.transform).gameObject.AddComponent<Spin>();

            var sfx = Obj("SfxPlayer").AddComponent<SfxPlayer>();
            // The clips hold only a name and a length, no sample data.
            sfx.tap = new AudioClip { name = "tap", length = 0.15f };
            sfx.hover = new AudioClip { name = "hover", length = 0.1f };
            // Background music plays from a child named Music under the SFX player.
            sfx.bgm = Obj("Music", sfx.transform).AddComponent<AudioSource>();
            sfx.bgm.clip = new AudioClip { name = "music", length = 180f };

            Obj("DeeplinkManager").AddComponent<DeeplinkManager>();
            Obj("GlobalSettings").AddComponent<GlobalSettings>();
        }

        static void OculusEntitlementError()
        {
            CameraRig();
            // The object name is spelled exactly like the component type it carries.
            Obj("OculusEntitlmentErrorSceneController").AddComponent<OculusEntitlmentErrorSceneController>();
            // A null parent makes the message a root object, found by the path "Message".
            Text("Message", null, "This app could not confirm that you own it.\nPress back to quit.");
        }

        static void PrivacyPolicyScene()
        {
            CameraRig();
            var go = Obj("PrivacyPolicySceneController");
            var pp = go.AddComponent<PrivacyPolicySceneController>();

            // Main and mini notices are both built 3 m ahead under the controller; the controller
            // holds both and the buttons in each.
            pp.privacyPolicyMain = Obj("PrivacyPolicyMain", go.transform, new Vector3(0, 0, 3));
            // Only the main notice gets the rotation script, with its start angle and show delay
            // as saved.
            var spinIn = pp.privacyPolicyMain.AddComponent<Swipe_Rotation_Script>();
            spinIn.StartAngle = 90;
            spinIn.Show_Delay = 10;
            Text("Title", pp.privacyPolicyMain.transform, "Privacy Notice");
            Text("Body", pp.privacyPolicyMain.transform, "We record how the app is used to improve it.\nAccept to continue.");
            pp.acceptButton = Tab("AcceptButton", pp.privacyPolicyMain.transform, "Accept");

            pp.privacyPolicyMini = Obj("PrivacyPolicyMini", go.transform, new Vector3(0, 0, 3));
            Text("Body", pp.privacyPolicyMini.transform, "We record how the app is used to improve it.");
            pp.okayButton = Tab("OkayButton", pp.privacyPolicyMini.transform, "OK");
        }

        static void HomeScene()
        {
            CameraRig();

            // The tab bar and the settings panel come first: SettingsController's Start looks up
            // the Wi-Fi checkbox before the home controller's Start hides it.
            var tabs = Obj("TabContainer", null, new Vector3(0, -1.2f, 3));
            // Tabs are named by position (left, center, right), so paths read TabContainer/center
            // and so on.
            Tab("left", tabs.transform, "Stories");
            var local = Tab("center", tabs.transform, "Downloads");
            // The downloads spinner is a child of the Downloads tab and moves with it.
            var downloadSpinner = Obj("SpinnerCanvas", local.transform);
            Quad("Spinner", downloadSpinner.transform).gameObject.AddComponent<Spin>();
            var settingsTab = Tab("right", tabs.transform, "Settings");

            // Local (0, 1.5, 0) under the tab bar at (0, -1.2, 3) puts the panel at world (0, 0.3,
            // 3), as neither has rotation or scale.
            var settingsGo = Obj("Settings", tabs.transform, new Vector3(0, 1.5f, 0));
            var settings = settingsGo.AddComponent<SettingsController>();
            Text("Version", Obj("VersionCanvas", settingsGo.transform).transform, "");
            var channels = Obj("ChannelSwitching", settingsGo.transform);
            Tab("DEV", channels.transform, "DEV");
            Tab("DRAFT", channels.transform, "DRAFT");
            Tab("PROD", channels.transform, "PROD");
            // Clicking the Settings tab calls the controller's own SetActive(true), added as an
            // entry on the tab's trigger.
            On(settingsTab.gameObject, EventTriggerType.PointerClick, () => settings.SetActive(true));

            // The Wi-Fi option is a root 0.4 m below the tab bar; the home controller gets the
            // reference.
            var wifi = Obj("DownloadOnlyOnWifiCanvas", null, new Vector3(0, -1.6f, 3));
            Quad("Checkbox", wifi.transform);
            Quad("Checkmark", wifi.transform);
            Text("Label", wifi.transform, "Download only on Wi-Fi");

            var home = Obj("HomeSceneController").AddComponent<HomeSceneController>();
            // Prefabs are passed as builder methods through Engine.Prefab.
            home.storyPanelPrefab = Engine.Prefab(StoryPanel);
            home.contentPanelPrefab = Engine.Prefab(ContentPanel);
            home.downloadOverlayPrefab = Engine.Prefab(DownloadOverlay);
            home.downloadOnlyOnWifiCanvas = wifi;
            home.noLocalContentMessage = Text("NoLocalContentMessage", null, "No local content").gameObject;
            home.noInternetMessage = Text("NoInternetMessage", null, "No internet connection").gameObject;
            // Both messages start inactive, so Resolve and the tree skip them until the controller
            // shows one.
            home.noInternetMessage.SetActive(false);
            home.noLocalContentMessage.SetActive(false);
            // The retry button is a root built like a back button.
            home.retryButton = Button("RetryButton", null, "Retry");

            var link = Text("PrivacyPolicyLink", null, "Privacy Notice");
            // The link is grey; its enter and exit handlers receive the link text itself.
            link.color = new Color32(0xA3, 0xA3, 0xA3, 0xFF);
            On(link.gameObject, EventTriggerType.PointerClick, () => home.openPrivacyPolicyScene());
            On(link.gameObject, EventTriggerType.PointerEnter, () => home.highlightPrivacyPolicyLink(link));
            On(link.gameObject, EventTriggerType.PointerExit, () => home.unHighlightPrivacyPolicyLink(link));
            Text("copyright", null, "");
        }

        // ------------------------------------------------------------------ panels of the content scenes

        /// <summary>The download, cancel and delete buttons with the delete confirmation.</summary>
        static ContentManagement ContentManagementPanel(Transform parent)
        {
            // ContentManagement's children are the download, delete and cancel buttons, the
            // progress text and the delete confirmation, in that order.
            var go = Obj("ContentManagement", parent);
            var cm = go.AddComponent<ContentManagement>();
            cm.downloadButton = Button("DownloadButton", go.transform, "Download").gameObject;
            cm.deleteButton = Button("DeleteButton", go.transform, "Delete").gameObject;
            cm.cancelButton = Button("CancelButton", go.transform, "Cancel").gameObject;
            cm.progressText = Text("ProgressText", go.transform, "");
            cm.deleteConfirmation = Obj("DeleteConfirmation", go.transform);
            Text("Question", cm.deleteConfirmation.transform, "Delete this download?");
            var yes = Button("DeleteYesButton", cm.deleteConfirmation.transform, "Yes").gameObject;
            var no = Button("DeleteNoButton", cm.deleteConfirmation.transform, "No").gameObject;
            // The three main buttons share the panel's hover handlers, which take no argument.
            foreach (var b in new[] { cm.downloadButton, cm.deleteButton, cm.cancelButton })
            {
                On(b, EventTriggerType.PointerEnter, () => cm.selectButton());
                On(b, EventTriggerType.PointerExit, () => cm.unSelectButton());
            }
            On(cm.downloadButton, EventTriggerType.PointerClick, () => cm.downloadContent());
            // Delete only asks: the confirmation's Yes deletes and No returns to the downloaded
            // state.
            On(cm.deleteButton, EventTriggerType.PointerClick, () => cm.showConfirmDeleteState());
            On(cm.cancelButton, EventTriggerType.PointerClick, () => cm.cancelDownload());
            // Yes and No have their own hover handlers.
            On(yes, EventTriggerType.PointerEnter, () => cm.selectDeleteYes());
            On(yes, EventTriggerType.PointerExit, () => cm.unSelectDeleteYes());
            On(yes, EventTriggerType.PointerClick, () => cm.deleteDownload());
            On(no, EventTriggerType.PointerEnter, () => cm.selectDeleteNo());
            On(no, EventTriggerType.PointerExit, () => cm.unSelectDeleteNo());
            On(no, EventTriggerType.PointerClick, () => cm.showDownloadedState());
            return cm;
        }

        /// <summary>The play-next button: a hover area with the label, the next title and a background.</summary>
        static PlayNextButton PlayNext(Transform parent)
        {
            var go = Obj("PlayNextButton", parent);
            var pn = go.AddComponent<PlayNextButton>();
            // Pointer events go to the Button quad, not to the PlayNextButton root, so commands
            // must name PlayNextButton/Button.
            var area = Quad("Button", go.transform).gameObject;
            pn.playNextText = Text("PlayNextText", go.transform, "Play next").gameObject;
            pn.nextContentTitleText = Text("NextContentTitle", go.transform, "").gameObject;
            // The next title is scaled to a tenth in x and y.
            pn.nextContentTitleText.transform.localScale = new Vector3(0.1f, 0.1f, 1);
            pn.bg = Quad("bg", go.transform).gameObject;
            On(area, EventTriggerType.PointerEnter, () => pn.hoverStart());
            On(area, EventTriggerType.PointerExit, () => pn.hoverEnd());
            On(area, EventTriggerType.PointerClick, () => pn.clicked());
            return pn;
        }

        // ------------------------------------------------------------------ prefabs

        static GameObject StoryPanel()
        {
            // The prefab root holds only Panel, which carries the renderer, the controller and the
            // pointer areas.
            var root = Obj("StoryPanel");
            var panel = Obj("Panel", root.transform);
            var material = new Material("StoryPanel");
            // A shown panel starts fully visible, as the scene's material holds it.
            material.SetFloat("_FullFade", 1);
            panel.AddComponent<MeshRenderer>().sharedMaterial = material;
            var spc = panel.AddComponent<StoryPanelController>();
            spc.launchOptionsUi = Obj("LaunchOptions", panel.transform);
            Text("ExploreLabel", spc.launchOptionsUi.transform, "Explore");
            Text("PlayLabel", spc.launchOptionsUi.transform, "Play");
            var explore = Obj("Explore", panel.transform);
            // The handlers read spc.exploreArea when the event fires, after the trigger returned
            // by On has been stored, so the controller receives the trigger itself; the
            // quick-launch area works the same way.
            spc.exploreArea = On(explore, EventTriggerType.PointerEnter, () => spc.onPointerEnter(spc.exploreArea));
            On(explore, EventTriggerType.PointerExit, () => spc.onPointerExit(spc.exploreArea));
            On(explore, EventTriggerType.PointerClick, () => spc.LoadStoryScene());
            var quick = Obj("QuickLaunch", panel.transform);
            spc.quickLaunchArea = On(quick, EventTriggerType.PointerEnter, () => spc.onPointerEnter(spc.quickLaunchArea));
            On(quick, EventTriggerType.PointerExit, () => spc.onPointerExit(spc.quickLaunchArea));
            On(quick, EventTriggerType.PointerClick, () => spc.quickLaunch());
            // The explore banner is a quad child of the panel.
            spc.exploreBanner = Quad("ExploreBanner", panel.transform).gameObject;
            return root;
        }

        static GameObject ContentPanel()
        {
            var root = Obj("ContentPanel");
            var cpc = root.AddComponent<ContentPanelController>();
            // One blank icon per content type, named so the tree can show which one a panel uses.
            cpc.video360 = Blank("icon_video360");
            cpc.video = Blank("icon_video");
            cpc.image360 = Blank("icon_image360");
            cpc.image = Blank("icon_image");
            cpc.gallery = Blank("icon_gallery");
            var panel = Quad("Panel", root.transform).gameObject;
            // The panel quad gets an empty EventTrigger; pointer entries for it are not added
            // here.
            panel.AddComponent<EventTrigger>();
            var details = Obj("ContentDetails", root.transform);
            // The RawImage sits at ContentPanel/ContentDetails/ContentIcon; the tree shows its
            // texture name once one is assigned.
            Obj("ContentIcon", details.transform).AddComponent<RawImage>();
            Quad("ContentTypeIcon", root.transform);
            return root;
        }

        static GameObject DownloadOverlay()
        {
            var root = Obj("DownloadOverlay");
            var overlay = root.AddComponent<DownloadOverlay>();
            overlay.text = Text("Text", root.transform, "");
            var cancel = Obj("Cancel", root.transform);
            // The highlight shown on hover is the CancelBg quad; pointer events go to the Cancel
            // object above it.
            overlay.cancelSelected = Quad("CancelBg", cancel.transform).gameObject;
            On(cancel, EventTriggerType.PointerClick, () => overlay.clickedCancel());
            On(cancel, EventTriggerType.PointerEnter, () => overlay.selectCancel());
            On(cancel, EventTriggerType.PointerExit, () => overlay.unSelectCancel());
            return root;
        }
    }
}
