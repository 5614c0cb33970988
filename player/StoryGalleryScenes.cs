// The story and gallery scenes of the build, as the Unity editor would have saved them.
using StandIn;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        static void StoryScene()
        {
            CameraRig();
        }

        static void GalleryScene()
        {
            CameraRig();
        }
    }
}
