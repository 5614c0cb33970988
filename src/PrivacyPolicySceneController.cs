/*
 * Shows the privacy policy. Before acceptance it shows the full policy, whose accept button stores
 * acceptance in PlayerPrefs and unloads this scene. Afterwards it shows a short version, whose
 * okay button opens the home scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class PrivacyPolicySceneController : BaseSceneController
{
    public const string PP_ACCEPTED_PREF = "PP_ACCEPTED";
    public GameObject privacyPolicyMain, privacyPolicyMini;
    public TabButton acceptButton, okayButton;

    private void Start()
    {
        FindObjectOfType<CameraInputSystem>().transform.Find("InputController").gameObject.SetActive(true);
        Camera.main.clearFlags = CameraClearFlags.Color;

        // This Start replaces the base one, so base.Start() is called to register the back-button
        // handler.
        base.Start();

        // Acceptance is stored as 1, and a missing key reads as 0, so the first launch shows the
        // full policy.
        int accepted = PlayerPrefs.GetInt(PP_ACCEPTED_PREF, 0);
        if (accepted == 0)
        {
            showMain();
        }
        else
        {
            showMini();
        }


        BaseSceneController.FadeIn();
    }

    private void showMain()
    {
        privacyPolicyMain.SetActive(true);
        privacyPolicyMini.SetActive(false);

        EventTrigger et = acceptButton.GetComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) => 
        {            
            gameObject.SetActive(false);
            PlayerPrefs.SetInt(PP_ACCEPTED_PREF, 1);
            // Expects a StartupSceneController in another loaded scene; its spinner is shown while
            // this scene unloads.
            FindObjectOfType<StartupSceneController>().spinner.gameObject.SetActive(true);
            SceneManager.UnloadSceneAsync("PrivacyPolicyScene");

        });
        et.triggers.Add(entry);

    }

    private void showMini()
    {
        privacyPolicyMain.SetActive(false);
        privacyPolicyMini.SetActive(true);

        EventTrigger et = okayButton.GetComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) => { OpenScene("HomeScene"); });
        et.triggers.Add(entry);
    }

    protected override void OnBackPressed()
    {
        // Back only leaves from the short version. On the full policy it does nothing here, and
        // the base handler returns true.
        if (privacyPolicyMini.activeSelf)
            OpenScene("HomeScene");
    }
}
