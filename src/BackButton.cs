/*
 * A clickable 3D button that recolours its "bg" child on hover and reports clicks to one listener.
 * Start adds an EventTrigger with enter, exit and click entries to that child. A click waits for
 * SfxPlayer's tap length before calling the listener, and it is ignored when no listener has been
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BackButton : MonoBehaviour
{
    public interface IOnButtonClick
    {
        void OnButtonClick();
    }
    private IOnButtonClick clickListener;
    Material bg;

    /// <summary>
    /// Holds one listener, and a later call replaces the earlier one.
    /// </summary>
    public void SetOnClickListener(IOnButtonClick listener)
    {
        clickListener = listener;
    }

    // Use this for initialization
    void Start()
    {
        var bgObject = transform.Find("bg").gameObject;
        bg = bgObject.GetComponent<Renderer>().material;
        bg.SetColor("_Color", Color.black);
        var trigger = bgObject.AddComponent<EventTrigger>();
        // Layer 5 is Unity's built-in UI layer.
        bgObject.layer = 5;
        var pointerEnter = new EventTrigger.Entry();
        pointerEnter.eventID = EventTriggerType.PointerEnter;
        pointerEnter.callback.AddListener(eventData =>
        {
            bg.SetColor("_Color", Colors.secondaryDark);
        });
        trigger.triggers.Add(pointerEnter);
        var pointerExit = new EventTrigger.Entry();
        pointerExit.eventID = EventTriggerType.PointerExit;
        pointerExit.callback.AddListener(eventData =>
        {
            bg.SetColor("_Color", Color.black);

        });
        trigger.triggers.Add(pointerExit);

        var pointerClick = new EventTrigger.Entry();
        pointerClick.eventID = EventTriggerType.PointerClick;
        pointerClick.callback.AddListener(eventData =>
        {
            if(clickListener != null)
            {
                // Each click starts its own coroutine, so two clicks within the wait call the
                // listener twice.
                StartCoroutine(delayButtonClick());
            }
        });
        trigger.triggers.Add(pointerClick);

        SfxPlayer.setupSounds(bgObject);
    }

    IEnumerator delayButtonClick()
    {
        yield return new WaitForSeconds(SfxPlayer.getTapLength());
        clickListener.OnButtonClick();
    }
}
