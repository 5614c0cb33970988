// The video scene of the build, as the Unity editor would have saved it.
using StandIn;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        static void VideoScene()
        {
            CameraRig();
        }
    }
}
