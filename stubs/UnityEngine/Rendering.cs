// Stand-in for Unity's rendering, audio and UI components, which draw and play nothing here:
// materials keep their colours, floats and textures; textures take their size and format from the
// real image bytes (PNG/JPEG through StbImageSharp, ASTC raw data, external textures).
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;
using StbImageSharp;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Texture mainTexture;

        public Material(string name) { this.name = name; }
        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Color GetColor(string property) { return colors.TryGetValue(property, out var c) ? c : Color.white; }
        public void SetColor(string property, Color value) { colors[property] = value; }
        public float GetFloat(string property) { return floats.TryGetValue(property, out var f) ? f : 0f; }
        public void SetFloat(string property, float value) { floats[property] = value; }
        /// <summary>Not Unity's: the float properties set, for the host's tree.</summary>
        public IEnumerable<KeyValuePair<string, float>> Floats { get { return floats; } }
    }

    public class Renderer : Component
    {
        Material shared, own;
        public bool enabled = true;
        public Material sharedMaterial { get { return shared; } set { shared = value; own = null; } }
        /// <summary>The first read makes this renderer's own copy.</summary>
        public Material material
        {
            get
            {
                // Unity names the copy with an added (Instance); the copy here keeps the source's
                // name.
                if (own == null) { own = new Material(shared ?? new Material("Default")); shared = own; }
                return own;
            }
            set { shared = own = value; }
        }
    }
    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public float startWidth, endWidth;
        readonly Vector3[] points = new Vector3[2];
        /// <summary>
        /// Only two points exist and nothing here sets them, so index 0 or 1 always gives the zero
        /// vector.
        /// </summary>
        public Vector3 GetPosition(int index) { return points[index]; }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public static Camera main
        {
            get
            {
                foreach (var c in Engine.FindAll(typeof(Camera), false))
                    if (c.gameObject.tag == "MainCamera") return (Camera)c;
                return null;
            }
        }
        public static Camera current { get { return main; } }
    }

    public static class RenderSettings
    {
        public static Material skybox;
    }

    public static class GL
    {
        /// <summary>There is no render thread: the plug-in's events have nothing to do.</summary>
        public static void IssuePluginEvent(int eventId) { }
    }

    public enum TextureFormat
    {
        RGB24 = 3, RGBA32 = 4,
        ASTC_RGB_4x4 = 48, ASTC_RGB_6x6 = 50, ASTC_RGB_8x8 = 51, ASTC_RGB_10x10 = 52, ASTC_RGB_12x12 = 53,
    }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode;
        /// <summary>
        /// Every texture reports the same placeholder pointer unless it is made as or updated to an
        /// external texture, where Unity gives the native GPU resource.
        /// </summary>
        internal IntPtr nativePtr = new IntPtr(1);
        public IntPtr GetNativeTexturePtr() { return nativePtr; }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        internal byte[] encoded;

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = false)
        {
            this.width = width; this.height = height; this.format = format;
        }

        /// <summary>Reads the size of a PNG or JPEG; throws on anything else.</summary>
        internal static Texture2D Decode(byte[] bytes, string name)
        {
            ImageInfo? info;
            using (var ms = new MemoryStream(bytes)) info = ImageInfo.FromStream(ms);
            if (info == null) throw new UnityException("not an image: " + name);
            var format = info.Value.ColorComponents == ColorComponents.RedGreenBlueAlpha || info.Value.ColorComponents == ColorComponents.GreyAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            return new Texture2D(info.Value.Width, info.Value.Height, format) { name = name, encoded = bytes };
        }

        internal void CopyFrom(Texture2D other)
        {
            width = other.width; height = other.height; format = other.format; encoded = other.encoded; name = other.name;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bw, bh;
            switch (format)
            {
                case TextureFormat.ASTC_RGB_4x4: bw = bh = 4; break;
                case TextureFormat.ASTC_RGB_6x6: bw = bh = 6; break;
                case TextureFormat.ASTC_RGB_8x8: bw = bh = 8; break;
                case TextureFormat.ASTC_RGB_10x10: bw = bh = 10; break;
                case TextureFormat.ASTC_RGB_12x12: bw = bh = 12; break;
                // Other formats take data of any length with no size check, where Unity throws
                // when the data is too short for the size and format.
                default: encoded = data; return;
            }
            int need = ((width + bw - 1) / bw) * ((height + bh - 1) / bh) * 16;
            if (data.Length < need) throw new UnityException("LoadRawTextureData: not enough data provided (" + data.Length + " of " + need + " bytes)");
            encoded = data;
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        /// <summary>
        /// Only the recorded size changes; the format and stored bytes stay as they were.
        /// </summary>
        public bool Resize(int width, int height) { this.width = width; this.height = height; return true; }
        /// <summary>
        /// Unity encodes the pixels; this always throws.
        /// </summary>
        public byte[] EncodeToPNG() { throw new NotImplementedException("EncodeToPNG"); }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            return new Texture2D(width, height, format) { name = "external", nativePtr = nativeTex };
        }
        public void UpdateExternalTexture(IntPtr nativeTex) { nativePtr = nativeTex; }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float spatialBlend;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; Engine.Log("sound: play " + (clip != null ? clip.name : "nothing") + " on " + name); }
        public void Stop() { isPlaying = false; Engine.Log("sound: stop " + (clip != null ? clip.name : "nothing") + " on " + name); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { Engine.Log("sound: " + clip.name + " at " + transform.position); }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }
}

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static float eyeTextureResolutionScale = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        /// <summary>
        /// Unity clamps fillAmount to 0..1; this plain field keeps any value.
        /// </summary>
        public float fillAmount;
    }
    public class RawImage : Behaviour
    {
        public Texture texture;
    }
    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }
}
