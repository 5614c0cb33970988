/*
 * Hover behaviour for one content panel: pointer enter on the Panel child shows the ContentDetails
 * child and sets a goal offset of 0.125, and pointer exit hides the details (except for VIDEO360)
 * and sets the goal back to 0. Start finds the children and adds the EventTrigger callbacks, which
 * only change the goal. Update eases the current offset toward that goal and places the panel,
 * details and optional icon at distance minus the offset along local z.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ContentPanelController : MonoBehaviour
{
    public enum ContentType
    {
        VIDEO360,
        VIDEO,
        IMAGE360,
        IMAGE,
        GALLERY
    }

    /// <summary>
    /// Set by the row layout in Helpers; Update reads it every frame, so a change shows on the next
    /// frame.
    /// </summary>
    [HideInInspector]
    public float distance = 2.5f;
    const float MAX_OFFSET = 0.125f;

    public Texture video360;
    public Texture video;
    public Texture image360;
    public Texture image;
    public Texture gallery;

    float goal = 0;
    float offset = 0;

    /// <summary>
    /// Starts as 0, which is VIDEO360, so a panel whose type is never set keeps its details
    /// visible.
    /// </summary>
    ContentType contentType = 0;

    Transform panel;
    Transform details;
    Transform icon;

    void Start()
    {


        //Grab the panel, and its content details
        panel = transform.Find("Panel");
        panel.gameObject.layer = 5;




        details = transform.Find("ContentDetails");
        icon = transform.Find("ContentTypeIcon");

        // Add gaze pointer handler
        EventTrigger trigger = panel.GetComponent<EventTrigger>();
        SfxPlayer.setupSounds(panel.gameObject);



        // Add pointer enter and pointer exit callbacks that show the details
        //  and set the values for lerping the position
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((eventData) =>
        {
            details.gameObject.SetActive(true);

            goal = MAX_OFFSET;
        });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((eventData) =>
        {
            if (contentType != ContentType.VIDEO360)
            {
                details.gameObject.SetActive(false);
            }

            goal = 0;
        });
        trigger.triggers.Add(entry);

        if (contentType == ContentType.VIDEO360)
        {
            details.gameObject.SetActive(true);
        }

    }

    void Update()
    {

        // Exponential ease: each frame closes 8×deltaTime of the remaining gap. At 60 fps that is
        // about 13%, so going from 0 toward 0.125 the first frame reaches about 0.017.
        offset += (goal - offset) * Time.deltaTime * 8f;

        //Set the new positions of the panel and content details
        panel.localPosition = new Vector3(0, 0, distance - offset);
        // Details sit 0.4015 below the panel and 0.01 nearer the origin; the icon gets the same
        // depth but keeps its own x and y.
        details.localPosition = new Vector3(0, -0.4015f, distance - offset - 0.01f);
        if (icon)//for plane end caps
        {
            icon.localPosition = new Vector3(icon.localPosition.x, icon.localPosition.y, distance - offset - 0.01f);
        }
    }

    public void setContentType(ContentType type)
    {
        contentType = type;

        switch (type)
        {
            case ContentType.VIDEO360:
                // The icon is found by path rather than through details, so this works even if
                // called before Start has run.
                transform.Find("ContentDetails").Find("ContentIcon").GetComponent<RawImage>().texture = video360;
                break;
            case ContentType.VIDEO:
                transform.Find("ContentDetails").Find("ContentIcon").GetComponent<RawImage>().texture = video;
                break;
            case ContentType.IMAGE360:
                transform.Find("ContentDetails").Find("ContentIcon").GetComponent<RawImage>().texture = image360;
                break;
            case ContentType.IMAGE:
                transform.Find("ContentDetails").Find("ContentIcon").GetComponent<RawImage>().texture = image;
                break;
            case ContentType.GALLERY:
                transform.Find("ContentDetails").Find("ContentIcon").GetComponent<RawImage>().texture = gallery;
                break;
        }
    }
}
