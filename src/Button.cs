/*
 * A clickable 3D button with "bg" and "outline" children and a TextMeshPro label that reports
 * clicks to one listener. Start sets the idle colours and adds an EventTrigger to the outline
 * child. On hover the outline turns primary, the background dark grey and the label primary. On
 * exit the outline returns to black, the background to primary and the label to black. A click
 * calls the listener at once, if one is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using ControllerSelection;

public class Button : MonoBehaviour
{
    public interface IOnButtonClick
    {
        void OnButtonClick();
    }
    private IOnButtonClick clickListener;
    Material bg;
    Material outline;
    TMP_Text text;

    public void SetOnClickListener(IOnButtonClick listener)
    {
        clickListener = listener;
    }

    // Use this for initialization
    void Start () {
        bg = transform.Find("bg").GetComponent<Renderer>().material;
        // This local GameObject shadows the outline field, which holds the Material; this.outline
        // below refers to the field.
        var outline = transform.Find("outline").gameObject;
        this.outline = outline.GetComponent<Renderer>().material;
        text = gameObject.transform.GetComponentInChildren<TMP_Text>();
        this.outline.SetColor("_Color", Color.black);
        bg.SetColor("_Color", Colors.primary);
        this.text.color = Color.black;
        var trigger = outline.AddComponent<EventTrigger>();
        // Layer 5 is Unity's built-in UI layer, and because the trigger sits on the outline,
        // pointer events reach the button through the outline object rather than bg.
        outline.layer = 5;
        var pointerEnter = new EventTrigger.Entry();
        pointerEnter.eventID = EventTriggerType.PointerEnter;
        pointerEnter.callback.AddListener(eventData =>
        {
            this.outline.SetColor("_Color", Colors.primary);
            bg.SetColor("_Color", Colors.secondaryDark);
            text.color = Colors.primary;
        });
        trigger.triggers.Add(pointerEnter);
        var pointerExit = new EventTrigger.Entry();
        pointerExit.eventID = EventTriggerType.PointerExit;
        pointerExit.callback.AddListener(eventData =>
        {
            this.outline.SetColor("_Color", Color.black);
            bg.SetColor("_Color", Colors.primary);
            this.text.color = Color.black;

        });
        trigger.triggers.Add(pointerExit);

        var pointerClick = new EventTrigger.Entry();
        pointerClick.eventID = EventTriggerType.PointerClick;
        pointerClick.callback.AddListener(eventData =>
        {
            if(clickListener != null)
            {
                clickListener.OnButtonClick();
            }
        });
        trigger.triggers.Add(pointerClick);
    }
}
