/*
 * Controls one story panel on the home screen. Hovering eases the panel toward the viewer, shows
 * its launch options and asks the home scene to look at it. A click either opens the story's page
 * after a short delay or quick-launches the story's default content according to its type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class StoryPanelController : MonoBehaviour
{
    public string id;
    public int order;

    private const float MAX_OFFSET = 0.125f;

    public GameObject launchOptionsUi = null;
    public EventTrigger quickLaunchArea = null;
    public EventTrigger exploreArea = null;
    public GameObject exploreBanner = null;

    private float goal = 0f;
    private float offset = 0f;
    /// <summary>
    /// The resting distance is 4.5 along local z, and the hover offset is subtracted from it.
    /// </summary>
    private float distance = .45f * 10f;

    public void Start()
    {
        /* Set layer to make panels raycastable */
        gameObject.layer = 5;

        launchOptionsUi.SetActive(false);

        SfxPlayer.setupSounds(gameObject);
    }

    public void onPointerEnter(EventTrigger et)
    {
        goal = MAX_OFFSET;
        FindObjectOfType<HomeSceneController>().lookAtPanel(order);        
        launchOptionsUi.SetActive(true);
 
        // Only the explore area lightens the banner, and pointer exit restores its dark color.
        if (et == exploreArea)
            exploreBanner.GetComponent<MeshRenderer>().material.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }

    public void onPointerExit(EventTrigger et)
    {
        goal = 0f;
        launchOptionsUi.SetActive(false);

        if (et == exploreArea)
            exploreBanner.GetComponent<MeshRenderer>().material.color = new Color(0f, 0f, 0f, 0.5f);
    }

    private void Update()
    {
        // Each frame, offset moves part of the way toward goal at about 8 times the remaining gap
        // per second. At 60 fps, going from 0 toward 0.125, the first step is 0.125 × 8 / 60 ≈
        // 0.017.
        offset += (goal - offset) * Time.deltaTime * 8f;
        transform.localPosition = new Vector3(0f, 0f, distance - offset);
    }

    public void LoadStoryScene()
    {
        StartCoroutine(delayLoadStoryScene());
    }

    public IEnumerator delayLoadStoryScene()
    {
        // Waiting one frame lets the home scene update its scroll and click state before these
        // checks. A scroll or an ignored click cancels the load; otherwise the load waits for the
        // tap sound's length.
        yield return null;

        HomeSceneController hsc = FindObjectOfType<HomeSceneController>();
        if (hsc.ignoreClicks || hsc.scrollMode != HomeSceneController.ScrollMode.NONE)
            yield break;

        yield return new WaitForSeconds(SfxPlayer.getTapLength());
        hsc.LoadStoryScene(id);

    }

    public void quickLaunch()
    {
        Firebase.Collection c = FirebaseManager.instance.getCollection(id);
        string startId = c.default_content;

        // A null or empty default falls back to the collection's first item. Content types other
        // than video, gallery and image do nothing.
        if (startId == null || startId == string.Empty)
        {
            startId = c.content[0].id;
        }

        switch (FirebaseManager.instance.getContentType(startId))
        {
            case Strings.VIDEO:
                FindObjectOfType<HomeSceneController>().OpenVideo(FirebaseManager.instance.getVideo(startId), id);
                break;

            case Strings.GALLERY:
                FindObjectOfType<HomeSceneController>().OpenPhotoGallery(startId, id);
                break;

            case Strings.IMAGE:
                FindObjectOfType<HomeSceneController>().OpenImage(startId, id);
                break;

        }        

        
    }
}
