/*
 * At Start, sets the Canvas's world camera to Camera.current.
 */
using UnityEngine;

public class CanvasInput : MonoBehaviour {

    void Start()
    {
        gameObject.GetComponent<Canvas>().worldCamera = Camera.current;
    }
}
