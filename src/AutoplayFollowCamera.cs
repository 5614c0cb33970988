/*
 * Turns an object around the vertical axis so that it eases toward the main camera's yaw, and
 * stops following while the pointer is over any of its panels. Start adds PointerEnter and
 * PointerExit entries to each panel's EventTrigger, creating the trigger if it is missing, and
 * these entries clear and set the follow flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AutoplayFollowCamera : MonoBehaviour {


    public GameObject[] panels;

    float curY;

    bool follow = true;


    // Use this for initialization
    void Start () {
        for (int i = 0; i < panels.Length; i++)
        {
            var panel = panels[i];
            var trigger = panel.GetComponent<EventTrigger>();
            if (trigger == null)
            {
                trigger = panel.AddComponent<EventTrigger>();
            }
            var pointerEnter = new EventTrigger.Entry();
            pointerEnter.eventID = EventTriggerType.PointerEnter;
            pointerEnter.callback.AddListener(eventData =>
            {
                follow = false;
            });
            trigger.triggers.Add(pointerEnter);
            var pointerExit = new EventTrigger.Entry();
            pointerExit.eventID = EventTriggerType.PointerExit;
            pointerExit.callback.AddListener(eventData =>
            {
                follow = true;
            });
            trigger.triggers.Add(pointerExit);
        }
    }
	
	// Update is called once per frame
	void Update () {
        if(!follow)
        {
            return;
        }

        float curY = transform.eulerAngles.y;
        float deltaY = Camera.main.transform.eulerAngles.y - curY;
        // Wraps the difference into -180..180 so the object turns the short way: camera 350 and
        // object 10 give 340, which becomes -20. Each frame covers deltaY * deltaTime, about a
        // third of a degree at 60 fps, and x and z rotation are reset to 0.
        deltaY = deltaY > 180 ? deltaY - 360 : deltaY;
        deltaY = deltaY < -180 ? deltaY + 360 : deltaY;
        float newY = curY + deltaY * Time.deltaTime;
        transform.eulerAngles = new Vector3(0, newY, 0);
    }
}
