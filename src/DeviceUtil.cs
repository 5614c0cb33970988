using UnityEngine;
using UnityEngine.VR;

public class DeviceUtil
{
    #region  Device Check

#if UNITY_ANDROID
    public static bool IsOculusGo
    {
        get
        {
#if OCULUS_QUEST
            return false;
#else
            return SystemInfo.deviceModel.Equals("Oculus Pacific");
#endif
        }
    }
#endif

#endregion
}
