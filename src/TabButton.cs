/*
 * Styles a tab button in a world-space menu: on Start it finds its label, outline and background
 * children and wires hover colors, and setSelected shows or hides the outline.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class TabButton : MonoBehaviour
{
    private GameObject objSelected;
    private Transform label;
    private TMP_Text labelText;

	void Start ()
    {
        label = transform.Find("Canvas");
        labelText = label.GetComponentInChildren<TMP_Text>();

        objSelected = transform.Find("outline").gameObject;
        GameObject bgObject = transform.Find("bg").gameObject;
        // Renderer.material gives this renderer its own material copy, so color changes stay on
        // this tab.
        Material bg = bgObject.GetComponent<Renderer>().material;

        bg.SetColor("_Color", Color.black);

        EventTrigger trigger = gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        // Hover switches the background to secondaryDark, and leaving restores black, the color
        // set at start.
        entry.callback.AddListener((eventData) => { bg.SetColor("_Color", Colors.secondaryDark); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((eventData) => { bg.SetColor("_Color", Color.black); });
        trigger.triggers.Add(entry);

        SfxPlayer.setupSounds(gameObject);
        // Layer 5 is Unity's built-in UI layer.
        gameObject.layer = 5;
    }

    public void setSelected(bool selected)
    {
        objSelected.SetActive(selected);
    }
}
