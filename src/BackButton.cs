using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Hover and click handling for a child named "bg". The listener can be set at any time before the
/// click.
/// </summary>
public class BackButton : MonoBehaviour
{
    public interface IOnButtonClick
    {
        void OnButtonClick();
    }
    private IOnButtonClick clickListener;
    Material bg;

    public void SetOnClickListener(IOnButtonClick listener)
    {
        clickListener = listener;
    }

    // Use this for initialization
    void Start()
    {
        var outline = transform.Find("bg").gameObject;
        // Reading .material gives this renderer its own material instance, so colour changes do
        // not affect other buttons.
        bg = outline.GetComponent<Renderer>().material;
        bg.SetColor("_Color", Color.black);
        var trigger = outline.AddComponent<EventTrigger>();
        // Layer 5 is Unity's built-in UI layer.
        outline.layer = 5;
        var pointerDown = new EventTrigger.Entry();
        pointerDown.eventID = EventTriggerType.PointerEnter;
        pointerDown.callback.AddListener(eventData =>
        {
            bg.SetColor("_Color", Colors.secondaryDark);
        });
        trigger.triggers.Add(pointerDown);
        var pointerUp = new EventTrigger.Entry();
        pointerUp.eventID = EventTriggerType.PointerExit;
        pointerUp.callback.AddListener(eventData =>
        {
            bg.SetColor("_Color", Color.black);

        });
        trigger.triggers.Add(pointerUp);

        var pointerClick = new EventTrigger.Entry();
        pointerClick.eventID = EventTriggerType.PointerClick;
        pointerClick.callback.AddListener(eventData =>
        {
            if(clickListener != null)
            {
                StartCoroutine(delayButtonClick());
            }
        });
        trigger.triggers.Add(pointerClick);

        SfxPlayer.setupSounds(outline);
    }

    /// <summary>
    /// The listener fires only after the tap sound's length, so the sound plays out before the
    /// listener acts.
    /// </summary>
    IEnumerator delayButtonClick()
    {
        yield return new WaitForSeconds(SfxPlayer.getTapLength());
        clickListener.OnButtonClick();
    }
}
