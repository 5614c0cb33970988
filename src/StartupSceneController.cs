/*
 * Runs the first scene of the app: it checks the Oculus entitlement in non-debug builds and brings
 * up the data services. Start then waits for the Firebase manager to be ready and creates or
 * refreshes the download manager. It either jumps straight into content named by an unconsumed
 * deeplink or preloads the content list and opens the home scene. The deeplink handlers are also
 * used to restart this scene when content cannot be reached offline. The spinner's active state
 * acts as a gate, so neither path moves on until the spinner is shown.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

using Oculus.Platform;

public class StartupSceneController : BaseSceneController
{
    public Canvas spinner;

    void Awake()
    {
        // Debug builds skip the platform check entirely, so they run without an entitlement.
        if (!UnityEngine.Debug.isDebugBuild)
        {
            try
            {
                Oculus.Platform.Core.Initialize();
                Entitlements.IsUserEntitledToApplication().OnComplete(EntitlementCallback);
            }
            catch (UnityException UE)
            {
                // A failed initialization sends the user to the entitlement error scene instead of
                // continuing startup.
                Debug.LogError("Entitlement : Platform failed to initialize due to exception.");
                Debug.LogException(UE);
                OpenScene("OculusEntitlementError");
            }
        }
    }

    IEnumerator Start()
    {
        // The input controller stays off during startup, and VideoSceneController re-enables it
        // when a video scene starts.
        FindObjectOfType<CameraInputSystem>().transform.Find("InputController").gameObject.SetActive(false);

        BaseSceneController.FadeIn();

        // Must be first thing since other setups will require these permissions
        int accepted = PlayerPrefs.GetInt(PrivacyPolicySceneController.PP_ACCEPTED_PREF, 0);
        // A stored value of 0, including the default for a missing key, means the policy was never
        // accepted. The policy scene is loaded additively, so this coroutine keeps running
        // underneath it.
        if (accepted == 0)
        {
            // Hide the spinner so it doesn't appear out of nowhere
            spinner.gameObject.SetActive(false);
            SceneManager.LoadScene("PrivacyPolicyScene", LoadSceneMode.Additive);
        }

        GameObject firebase = new GameObject("Firebase Manager");
        firebase.AddComponent<FirebaseManager>();

        Camera.main.clearFlags = CameraClearFlags.SolidColor;

        // Polls once per frame, and every later step depends on the Firebase data being loaded.
        while (!FirebaseManager.instance.ready)
            yield return null;

        // If a DownloadManager object already exists, for example after this scene was reopened,
        // only its native content list is refreshed instead of a second one being created.
        if (GameObject.Find("DownloadManager") != null)
        {
            DownloadManager.instance.UpdateNativeContentList();
        } else
        {
            GameObject downloadManager = new GameObject("DownloadManager");
            downloadManager.AddComponent<DownloadManager>();
        }

        if (DeeplinkManager.instance && !DeeplinkManager.instance.consumed)
        {
            // Waits until the spinner is shown again, which the privacy step may have delayed,
            // before leaving the scene.
            while (!spinner.gameObject.activeSelf)
            {
                yield return null;
            }

            // Entering through deeplink
            string id = DeeplinkManager.instance.contentId;
            switch (FirebaseManager.instance.getContentType(id))
            {
                // Each known type opens its own scene and ends the coroutine, so preloading and
                // the home scene are skipped.
                case Strings.VIDEO:
                    StartDeeplinkVideo(id);
                    yield break;
                case Strings.GALLERY:
                    StartDeeplinkGallery(id);
                    yield break;
                case Strings.IMAGE:
                    StartDeeplinkImage(id);
                    yield break;
                default:
                    // An unknown type is marked consumed and startup falls through to the normal
                    // preload and home path.
                    DeeplinkManager.instance.consumed = true;
                    break;
            }
        }

        ContentPreloader preloader = gameObject.AddComponent<ContentPreloader>();
        // All content is preloaded before the home scene opens.
        yield return StartCoroutine(preloader.PreloadContent(FirebaseManager.instance.contentList));

        while (!spinner.gameObject.activeSelf)
        {
            yield return null;
        }

        LoadHomeScene();
    }

    /******************************************************************************************
     *
     * Deeplink Handlers
     *
     *******************************************************************************************/
    public void StartDeeplinkVideo(string videoId)
    {
        // The story id passed on below is null because a deeplink has no story to return to.
        Firebase.Video v = FirebaseManager.instance.getVideo(videoId);
        // Check if device has internet or video has been downloaded
        if (Helpers.hasInternet() || DownloadManager.instance.isContentDownloaded(v.id))
        {
            Firebase.Representation rep = v.getPreferredRepresentation();
            // The format is lowercased before comparison, so any casing of the linear format plays
            // as flat video, and everything else plays as 360.
            VideoPlayerController.MODE PlaybackMode = rep.display_format.ToLower() == Strings.LINEAR ? VideoPlayerController.MODE.LINEAR : VideoPlayerController.MODE.VR_360;
            VideoSceneController.SetVideoData(null, v.id, PlaybackMode);
            AnalyticsHelper.VideoView(v.id, v.title, rep.display_format);
            UnityEngine.SceneManagement.SceneManager.LoadScene("VideoScene");
        }
        else
        {
            // With no internet and no local copy, the Firebase manager is destroyed and this scene
            // reopens, so a new manager is created and startup runs from the beginning.
            Destroy(FirebaseManager.instance.gameObject);
            OpenScene("StartupScene");
        }
    }

    public void StartDeeplinkGallery(string galleryId)
    {
        // Check if device has internet or video has been downloaded
        if (Helpers.hasInternet() || DownloadManager.instance.isContentDownloaded(galleryId))
        {
            DownloadManager.instance.setIds(null, galleryId);
            GallerySceneController.SetGalleryData(null, galleryId);
            OpenScene("GalleryScene");
        }
        else
        {
            Destroy(FirebaseManager.instance.gameObject);
            OpenScene("StartupScene");
        }
    }

    public void StartDeeplinkImage(string imageId)
    {
        if (Helpers.hasInternet() || DownloadManager.instance.isContentDownloaded(imageId))
        {
            DownloadManager.instance.setIds(null, imageId);
            GallerySceneController.SetImageData(null, imageId);
            OpenScene("GalleryScene");
        }
        else
        {
            Destroy(FirebaseManager.instance.gameObject);
            OpenScene("StartupScene");
        }
    }

    /******************************************************************************************
     *
     * Oculus Platform Entitlement Callback
     *
     ******************************************************************************************/
    void EntitlementCallback(Message message)
    {
        // A failed entitlement check sends the user to the error scene, and a successful one only
        // logs.
        if (message.IsError)
        {
            print("Entitlement Failed");
            OpenScene("OculusEntitlementError");
        } else
        {
            print("Entitlement success");
        }
    }

    /******************************************************************************************
     *
     * Load Scenes
     *
     *******************************************************************************************/
    private void LoadHomeScene()
    {
        OpenScene("HomeScene");
    }

    /// <summary>
    /// The back action is ignored so the user cannot leave the startup scene.
    /// </summary>
    protected override void OnBackPressed()
    {
        /* Do nothing */
    }
}
