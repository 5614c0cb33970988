// The story and gallery scenes of the build, as the Unity editor would have saved them.
using StandIn;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// Title and subtitle sit 4.5 m ahead, 1.3 m and 1 m up; the content panel prefab is the
        /// same builder the home scene uses.
        /// </summary>
        static void StoryScene()
        {
            CameraRig();
            var story = Obj("StorySceneController").AddComponent<StorySceneController>();
            story.StoryTitle = Text("StoryTitle", null, "").gameObject;
            story.StoryTitle.transform.localPosition = new Vector3(0, 1.3f, 4.5f);
            story.StorySubtitle = Text("StorySubtitle", null, "").gameObject;
            story.StorySubtitle.transform.localPosition = new Vector3(0, 1f, 4.5f);
            story.contentPanelPrefab = Engine.Prefab(ContentPanel);
            // The back button is a root 3 m ahead, 1.3 m down.
            Button("Back Button", null, "Back").transform.localPosition = new Vector3(0, -1.3f, 3);
        }

        static void GalleryScene()
        {
            CameraRig();
            Obj("Environment");

            // The flat panels: the main one in front, its neighbours turned towards the viewer beside it.
            Quad("ImageMain", null).transform.localPosition = new Vector3(0, 0.5f, 3);
            var left = Quad("ImageLeft", null).transform;
            left.localPosition = new Vector3(-3.6f, 0.5f, 2);
            left.localEulerAngles = new Vector3(0, -45, 0);
            var right = Quad("ImageRight", null).transform;
            right.localPosition = new Vector3(3.6f, 0.5f, 2);
            right.localEulerAngles = new Vector3(0, 45, 0);
            Quad("ArrowLeft", null).transform.localPosition = new Vector3(-2.1f, 0.5f, 2.9f);
            Quad("ArrowRight", null).transform.localPosition = new Vector3(2.1f, 0.5f, 2.9f);
            Text("Text", Obj("Title", null, new Vector3(0, 2.5f, 3)).transform, "");
            Button("Back Button", null, "Back").transform.localPosition = new Vector3(-1.5f, -1.6f, 2.8f);

            var gallery = Obj("GallerySceneController").AddComponent<GallerySceneController>();
            gallery.linearSkybox = new Material("linearSkybox");
            gallery.monoSkybox = new Material("monoSkybox");
            gallery.tbSkybox = new Material("tbSkybox");
            gallery.sbsSkybox = new Material("sbsSkybox");

            var pager = Obj("GalleryPager", null, new Vector3(0, -1.4f, 2.9f)).AddComponent<GalleryPager>();
            // Each indicator is a parentless quad built from the lambda whenever the prefab is
            // used.
            pager.IndicatorPrefab = Engine.Prefab(() => Quad("Indicator", null).gameObject);
            Quad("view pager indicator selection", pager.transform);

            // Here the content management and play-next panels are roots, not children of MenuUI
            // as in the video scene, so their paths start at ContentManagement and PlayNextButton.
            ContentManagementPanel(null).transform.localPosition = new Vector3(1.5f, -1.6f, 2.8f);
            PlayNext(null).transform.localPosition = new Vector3(2.5f, -1.6f, 2.6f);
        }
    }
}
