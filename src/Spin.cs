/*
 * Rotates the object about Z by half a turn per second since level load.
 */
using UnityEngine;

public class Spin : MonoBehaviour {

    private float speed = 0.5f;

    void Update()
    {
        this.transform.localEulerAngles = new Vector3(0, 0, -Time.timeSinceLevelLoad * speed * 360);
    }
}
