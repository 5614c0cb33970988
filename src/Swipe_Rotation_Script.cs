/*
 * Spins an object about Y toward EndAngle while its Y scale grows from zero, then shrinks it and
 * destroys it once Show is false. Show_Delay and Angle_Delay count frames before each animation
 * starts, and SetAngle moves the current angle at once.
 */
using UnityEngine;

public class Swipe_Rotation_Script : MonoBehaviour
{
    public int Show_Delay;
    public int Angle_Delay;
    public float StartAngle;
    public float EndAngle;

    private float showspeed = 10.0f;
    private float anglespeed = 150;
    private float Rot;
    private float zoom;
    public bool Show = true;

    void Start()
    {
        // force a spin!
        transform.eulerAngles = new Vector3(0, 1080 + StartAngle, 0);
        // The 1080 added to the angle means three extra full turns.
        Rot = StartAngle;
    }

    void Update()
    {
        if (Show_Delay == 0)
        {
            if (Show == true)
            {
                zoom = Mathf.Clamp01(zoom + Time.deltaTime * showspeed);
            }
            else
            {
                zoom = Mathf.Clamp01(zoom - Time.deltaTime * showspeed);

                if (zoom == 0)
                {
                    // Reached only when the clamp has driven zoom to exactly zero.
                    Destroy(this.gameObject);
                }
            }
        }
        else
        {
            Show_Delay--;
        }

        if (Angle_Delay == 0)
        {
            if (EndAngle != Rot)
            {
                // The step shrinks as the gap closes: a 30 degree gap gives 3.001, and at 60 fps
                // times 150 that is about 7.5 degrees this frame.
                float diff = 0.001f + Mathf.Abs(EndAngle - Rot) / 10;
                float altdiff = 0.001f + Mathf.Abs(Rot - EndAngle) / 10;

                if (diff > altdiff)
                    diff = altdiff;

                if (EndAngle >= Rot)
                {
                    Rot = Rot + diff * Time.deltaTime * anglespeed;
                }
                else
                {
                    Rot = Rot - diff * Time.deltaTime * anglespeed;
                }
            }
        }
        else
        {
            Angle_Delay--;
        }

        transform.localEulerAngles = new Vector3(0, 1080 + Rot, 0);
        transform.localScale = new Vector3(1, zoom, 1);
    }

    public void SetAngle(float newRot)
    {
        Rot = newRot;
    }
}
