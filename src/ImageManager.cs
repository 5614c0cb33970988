/*
 * Loads textures by URL and hands each one to an IImageTarget. It tries, in turn, an in-memory
 * cache, thumbnails bundled under Resources, a file cache in persistentDataPath, and finally the
 * network or a local file. The memory cache is a dictionary paired with a list kept in
 * least-recently-used order. One instance is created on first use of instance and survives scene
 * loads, and callers run loadImage or loadImages as coroutines on it. MaterialTarget and
 * RawImageTarget adapt a material or a RawImage as targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ImageManager : MonoBehaviour
{
    /// <summary>
    /// Receiver of a finished texture; SetTexture is called once for each load that succeeds.
    /// </summary>
    public interface IImageTarget
    {
        void SetTexture(Texture texture);
    }

    static ImageManager _instance;

    // Image Cache
    IDictionary<string,Texture> textureCache = new Dictionary<string, Texture>();
    /// <summary>
    /// URLs in use order, oldest first; the list mirrors the keys of textureCache and decides which
    /// entry saveToTextureCache drops.
    /// </summary>
    IList<string> textureIndex = new List<string>();

    public static ImageManager instance
    {
        get
        {
            // Only this getter assigns _instance; the GameObject it creates is kept across scene
            // loads.
            if (_instance == null)
            {
                GameObject go = new GameObject("ImageManager");
                _instance = go.AddComponent<ImageManager>();
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }

    private void Start()
    {
        ShortcutHelper.instance.registerShortcut(KeyCode.I, PrintImageCacheInfo, "Display ImageCache Info");      
    }

    private void PrintImageCacheInfo()
    {
        print("ImageManager : " + textureIndex.Count + " images cached");
    }

    public IEnumerator loadImage(string url, IImageTarget target)
    {
        // Check Texture Cache
        if (textureIndex.Contains(url))
        {
            loadImageFromTextureCache(url, target);
            yield break;
        }
        else
        {
            yield return StartCoroutine(loadImageFromDiskOrWeb(url, target));
        }
    }

    private IEnumerator loadImageFromDiskOrWeb(string url, IImageTarget target)
    {
        string path = url;
        // The bundle and disk caches are keyed only by the unescaped file name, so different URLs
        // ending in the same name share an entry. Separators that come out of the unescaping are
        // dropped with the folders before them, so the file stays inside the cache folder.
        string filename = Path.GetFileName(WWW.UnEscapeURL(Path.GetFileName(url)));
        // Any path not starting with "http" is read as a local file and is never written to the
        // disk cache.
        bool local = !path.StartsWith("http");
        Texture2D tex = null;

        // A bundled thumbnail wins over every other source and skips both the download and the
        // disk save, though it still reaches the target and the memory cache.
        tex = checkBundle(filename);

        if (tex == null)
        {
            if (!local)
            {
                // Check Disk Cache
                string cachedFile = checkDiskCache(filename);
                if (cachedFile != null)
                    path = "file://" + cachedFile;
            }
            else
                path = "file://" + url;

            // Request Image
            WWW www = new WWW(path);
            yield return www;
            // On failure, nothing is cached and the target is never called.
            if (www.error != null)
            {
                Debug.LogError("ImageManager: Error loading image : " + path);
                yield break;
            }

            // ASTC data follows a 16-byte file header, so the blocks after it are uploaded as they
            // are with LoadRawTextureData.
            if (path.Contains(".astc"))
            {
                var bytes = www.bytes;
                int headerLength = 16;
                byte[] textureBytes = new byte[bytes.Length - headerLength];
                byte[] headerbytes = new byte[headerLength];
                System.Array.Copy(bytes, 0, headerbytes, 0, headerLength);
                System.Array.Copy(bytes, headerLength, textureBytes, 0, textureBytes.Length);

                byte blocksize = headerbytes[4];
                // Width and height are 24-bit little-endian values: bytes 7–9 of 0x00, 0x04, 0x00
                // give 4 × 256 = 1024.
                int xsize = headerbytes[7] + 256 * headerbytes[8] + 65536 * headerbytes[9];
                int ysize = headerbytes[10] + 256 * headerbytes[11] + 65536 * headerbytes[12];

                TextureFormat texFormat;
                // Only square block footprints are mapped, taken from byte 4; any other value
                // falls back to 4×4.
                switch (blocksize)
                {
                    case 4:
                        texFormat = TextureFormat.ASTC_RGB_4x4;
                        break;
                    case 6:
                        texFormat = TextureFormat.ASTC_RGB_6x6;
                        break;
                    case 8:
                        texFormat = TextureFormat.ASTC_RGB_8x8;
                        break;
                    case 10:
                        texFormat = TextureFormat.ASTC_RGB_10x10;
                        break;
                    case 12:
                        texFormat = TextureFormat.ASTC_RGB_12x12;
                        break;
                    default:
                        texFormat = TextureFormat.ASTC_RGB_4x4;
                        break;
                }
                try
                {
                    tex = new Texture2D(xsize, ysize, texFormat, false /* mipmap */);
                    tex.LoadRawTextureData(textureBytes);
                    tex.wrapMode = TextureWrapMode.Clamp;
                    // Apply with makeNoLongerReadable set to true uploads the texture to the GPU
                    // and frees the CPU copy.
                    tex.Apply(false, true);
                }
                catch (System.Exception)
                {
                    Debug.LogError("ImageManager: Unable to create texture : " + url);
                    yield break;
                }
                yield return null;
            }
            else
            {
                try
                {
                    // Each read of www.texture makes a new texture, so it is read once and destroyed
                    // once its size and format are taken.
                    Texture2D downloaded = www.texture;
                    tex = new Texture2D(downloaded.width, downloaded.height, downloaded.format, false);
                    Destroy(downloaded);
                    www.LoadImageIntoTexture(tex);
                    tex.wrapMode = TextureWrapMode.Clamp;
                }
                catch (System.Exception)
                {
                    Debug.LogError("ImageManager: Unable to create texture : " + url);
                    yield break;
                }
            }
            yield return null;

            // Store To Disk Cache
            if (!local)
            {
                // Saves the bytes as downloaded, header included, under the short file name used
                // for lookup.
                saveToDiskCache(filename, www.bytes);
                yield return null;
            }
        }

        if (target != null)
        {
            target.SetTexture(tex);
        }
        yield return null;

        // Store To TextureCache
        saveToTextureCache(url, tex);
    }

    private void loadImageFromTextureCache(string url, IImageTarget target)
    {
        // Moving the URL to the end marks it most recently used, so eviction reaches it last.
        textureIndex.Remove(url);
        textureIndex.Add(url);
        target.SetTexture(textureCache[url]);
    }


    /// <summary>
    /// targets must line up with imageUrls by index. All memory hits are served first; then the
    /// misses load one after another, each nested coroutine finishing before the next starts.
    /// </summary>
    public IEnumerator loadImages(List<string> imageUrls, List<IImageTarget> targets)
    {
        IList<int> unprocessedUrls = new List<int>();
        int index = 0;

        // Check Texture Cache
        foreach (string url in imageUrls)
        {
            if (textureIndex.Contains(url))
            {
                loadImageFromTextureCache(imageUrls[index], targets[index]);
            }
            else
            {
                unprocessedUrls.Add(index);
            }

            index++;
        }

        // Check Disk Cache
        foreach (int unprocessed in unprocessedUrls)
        {
            yield return loadImageFromDiskOrWeb(imageUrls[unprocessed], targets[unprocessed]);
        }

        yield return null;
    }

    /// <summary>
    /// Warms the caches without a target; a URL already in memory is skipped.
    /// </summary>
    public IEnumerator loadImages(HashSet<string> imageUrls)
    {
        // Check Texture Cache
        foreach (string url in imageUrls)
        {
            if (!textureIndex.Contains(url))
            {
                yield return loadImageFromDiskOrWeb(url, null);
            }
        }

        yield return null;
    }

    // Store Image to Cache & Index
    void saveToTextureCache(string url, Texture2D texture)
    {
        // Check size
        if (textureIndex.Count > 50)
        {
            string remove = textureIndex[0];
            textureCache.Remove(remove);
            textureIndex.Remove(remove);
        }

        // Add Texture. A URL loaded twice at once (or listed twice) replaces its entry and moves
        // to the end.
        textureCache[url] = texture;
        textureIndex.Remove(url);
        textureIndex.Add(url);
    }


    // Load from Bundle
    static Texture2D checkBundle(string name)
    {
        // The extension, if any, is stripped to form the resource path.
        Texture2D _resource = Resources.Load<Texture2D>("bundled_thumbs/" + Path.GetFileNameWithoutExtension(name));
        // Resources.Load gives null when nothing matches, and the caller then falls through to the
        // disk cache or the download.
        if (_resource != null)
        {
            _resource.wrapMode = TextureWrapMode.Clamp;
        }
        return _resource;
    }

    // Load from Disk Cache
    static string checkDiskCache(string filename)
    {
        DirectoryInfo cacheDir = new DirectoryInfo(Application.persistentDataPath + "/cache");
        if (!cacheDir.Exists)
        {
            cacheDir.Create();
        }
        FileInfo[] info = cacheDir.GetFiles();

        foreach (FileInfo file in info)
        {
            // Exact name match over every file, so the name must come from the same
            // Path.GetFileName step used when saving.
            if (file.Name == filename)
            {
                return file.FullName;
            }
        }

        return null;
    }

    // Save To Disk Cache
    public static void saveToDiskCache(string filename, byte[] texture)
    {
        DirectoryInfo cacheDir = new DirectoryInfo(Application.persistentDataPath + "/cache");
        if (!cacheDir.Exists)
        {
            cacheDir.Create();
        }
        // Overwrites any file of that name.
        File.WriteAllBytes(cacheDir.FullName + "/" + filename, texture);
    }
}


/// <summary>
/// Adapter that makes a material's main texture a load target.
/// </summary>
public class MaterialTarget : ImageManager.IImageTarget
{
    Material target;
    public MaterialTarget(Material material)
    {
        target = material;
    }

    public void SetTexture(Texture texture)
    {
        target.mainTexture = texture;
    }
}

/// <summary>
/// Adapter that puts the texture on a UI RawImage.
/// </summary>
public class RawImageTarget : ImageManager.IImageTarget
{
    RawImage target;
    public RawImageTarget(RawImage rawImage)
    {
        target = rawImage;
    }
    public void SetTexture(Texture texture)
    {
        target.texture = texture;
    }
}
