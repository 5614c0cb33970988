using UnityEngine;

#if UNITY_2017_3_OR_NEWER && UNITY_ANDROID && !UNITY_EDITOR
using UnityEngine.Android;
#endif

namespace Oculus.Platform
{
  public enum AchievementType
  {
    [System.ComponentModel.Description("UNKNOWN")]
    Unknown = 0,
    [System.ComponentModel.Description("SIMPLE")]
    Simple = 1,
    [System.ComponentModel.Description("BITFIELD")]
    Bitfield = 2,
    [System.ComponentModel.Description("COUNT")]
    Count = 3,
  }
}
