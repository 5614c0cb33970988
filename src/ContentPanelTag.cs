/*
 * Attaches a content id string to a GameObject.
 */
using UnityEngine;

public class ContentPanelTag : MonoBehaviour {
    public string id;
}
