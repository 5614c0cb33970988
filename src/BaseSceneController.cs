/*
 * Base class for scene controllers. On start it hooks the platform back button so that each short
 * press runs the subclass's OnBackPressed. OpenScene disables every EventTrigger, fades the main
 * camera out and, after one second, loads the next scene asynchronously; subclasses call FadeIn
 * when their scene is ready.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public abstract class BaseSceneController : MonoBehaviour
{
    private float InputThreshold = 0.25f;
    private float LastBackPressEventTime;

    protected abstract void OnBackPressed();

    public void Start()
    {
        OVRPlatformMenu platformMenu = new GameObject("OVRPlatformMenu").AddComponent<OVRPlatformMenu>();
        // The handler runs OnBackPressed first. It then returns true only on the home scene or
        // while the full privacy policy panel is showing.
        platformMenu.OnShortPress = () =>
        {
            OnBackPressed();

            bool preventClosingApp = (this is HomeSceneController) || userIsLookingAtPrivacyPolicy();
            return preventClosingApp;
        };
    }

    public bool userIsLookingAtPrivacyPolicy()
    {
        return (this is PrivacyPolicySceneController) && (this as PrivacyPolicySceneController).privacyPolicyMain.activeSelf;
    }

    public void Update()
    {

    }

    public void OpenScene(string scene)
    {
        // Disabling all triggers keeps further clicks from starting a second transition during the
        // fade.
        foreach (EventTrigger et in FindObjectsOfType<EventTrigger>())
            et.enabled = false;

        StartCoroutine(TransitionToScene(scene));
    }

    protected static void FadeIn()
    {
        Camera.main.GetComponent<OVRScreenFade>().FadeIn();
    }

    private void _OnBackPressed()
    {
        if (Time.time > LastBackPressEventTime + InputThreshold)
        {
            LastBackPressEventTime = Time.time;
            OnBackPressed();
        }
    }

    private IEnumerator TransitionToScene(string scene)
    {
        Camera.main.GetComponent<OVRScreenFade>().FadeOut();
        yield return new WaitForSeconds(1f);

        SceneManager.LoadSceneAsync(scene);
    }
}
