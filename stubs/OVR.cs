// Stand-ins for the headset SDK: OVRPlatformMenu (the host's back press calls OnShortPress),
// OVRScreenFade, OVRTouchpad (the host's swipes and taps), OVRInput (a controller unless the host
// runs with gaze only), OVRTrackedRemote, OVRManager and the sample's OVRPointerVisualizer.
using System;
using UnityEngine;

public class OVRPlatformMenu : MonoBehaviour
{
    /// <summary>Returns true when the app keeps the press; false opens the system's quit dialog.</summary>
    public Func<bool> OnShortPress;
}

public class OVRScreenFade : MonoBehaviour
{
    // The fade is drawn by the renderer, which is not here.
    public void FadeIn() { }
    public void FadeOut() { }
}

public static class OVRTouchpad
{
    public enum TouchEvent { SingleTap, Left, Right }
    public class TouchArgs : EventArgs
    {
        public TouchEvent TouchType;
    }

    public static event EventHandler TouchHandler;

    public static void Create() { }

    /// <summary>Not the SDK's: the host's touchpad gesture.</summary>
    public static void Raise(TouchEvent type) { TouchHandler?.Invoke(null, new TouchArgs { TouchType = type }); }

    /// <summary>Not the SDK's: drops every handler, for a new run of the host.</summary>
    public static void Reset() { TouchHandler = null; }
}

public static class OVRInput
{
    public enum Controller { None = 0, RTrackedRemote = 0x02000000 }

    /// <summary>Not the SDK's: what the host has connected (None for gaze only).</summary>
    public static Controller connected = Controller.RTrackedRemote;

    public static Controller GetActiveController() { return connected; }
}

public class OVRTrackedRemote : MonoBehaviour { }

public static class OVRManager
{
    public static int cpuLevel = 2;
}

namespace ControllerSelection
{
    public class OVRPointerVisualizer : MonoBehaviour
    {
        public OVRInput.Controller activeController = OVRInput.Controller.None;
        public GameObject gazePointer;

        void Update() { activeController = OVRInput.GetActiveController(); }
    }
}
